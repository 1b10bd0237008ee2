<%@ Page Language="C#" AutoEventWireup="true" Inherits="BuscarTipoRecurso" MasterPageFile="~/GRSalas.master" %>
<asp:Content ContentPlaceHolderID="Contenido" runat="server">
    <uc:Toolbar ID="ToolbarBusqueda" runat="server" OnSalirClick="Salir_Click" OnBuscarClick="Buscar_Click" OnNuevoClick="Nuevo_Click" OnExcelClick="Excel_Click" />
    <table class="filtro">
        <tr>
            <td>Descripción</td>
            <td><uc:Texto ID="txtDescripcion" runat="server" /></td>
            <td>De baja</td>
            <td><asp:CheckBox ID="chkBaja" runat="server" /></td>
        </tr>
    </table>
    <asp:Label ID="lblNumRegistros" runat="server" />
    <%-- Cada cabecera es una plantilla cuyo control 1 (tras el literal de espacios) es el LinkButton de ordenación. --%>
    <asp:GridView ID="grdBuscar" runat="server" CssClass="rejilla" AutoGenerateColumns="false" GridLines="None" AllowPaging="true" PageSize="10"
        OnRowDataBound="grdBuscar_RowDataBound" OnPageIndexChanging="grdBuscar_PageIndexChanging">
        <Columns>
            <asp:TemplateField>
                <HeaderTemplate>
                    <asp:LinkButton ID="lnkCodigo" runat="server" CommandName="Codigo" OnClick="OrdenarPor" Text="Código" />
                </HeaderTemplate>
                <ItemTemplate><asp:TextBox ID="txtCodigo" runat="server" CssClass="texto" ReadOnly="true" Width="50" Text='<%# Eval("Codigo") %>' /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate>
                    <asp:LinkButton ID="lnkDescripcion" runat="server" CommandName="Descripcion" OnClick="OrdenarPor" Text="Descripción" />
                </HeaderTemplate>
                <ItemTemplate><%# Eval("Descripcion") %></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
