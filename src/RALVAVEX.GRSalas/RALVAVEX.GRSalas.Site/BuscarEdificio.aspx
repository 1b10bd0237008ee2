<%@ Page Language="C#" AutoEventWireup="true" Inherits="BuscarEdificio" MasterPageFile="~/GRSalas.master" %>
<asp:Content ContentPlaceHolderID="Contenido" runat="server">
    <uc:Toolbar ID="ToolbarBusqueda" runat="server" OnSalirClick="Salir_Click" OnBuscarClick="Buscar_Click" OnNuevoClick="Nuevo_Click" OnExcelClick="Excel_Click" />
    <table class="filtro">
        <tr>
            <td>Nombre</td><td><asp:TextBox ID="txtNombre" runat="server" /></td>
            <td>País</td><td><asp:DropDownList ID="cboPais" runat="server" /></td>
        </tr>
        <tr>
            <td>Zona horaria</td><td><asp:DropDownList ID="cboZonaHoraria" runat="server" /></td>
            <td colspan="2"><asp:CheckBox ID="chkBaja" runat="server" Text="De baja" /></td>
        </tr>
    </table>
    <asp:Label ID="lblNumRegistros" runat="server" />
    <%-- Cada cabecera lleva su LinkButton de ordenación como Controls[1] (tras el literal de espacios). --%>
    <asp:GridView ID="grdBuscar" runat="server" CssClass="rejilla" AutoGenerateColumns="false" AllowPaging="true" PageSize="10"
        OnRowDataBound="grdBuscar_RowDataBound" OnPageIndexChanging="grdBuscar_PageIndexChanging">
        <Columns>
            <asp:TemplateField>
                <HeaderTemplate>
                    <asp:LinkButton ID="lnkCodigo" runat="server" CommandName="Codigo" OnClick="OrdenarPor" Text="Código" />
                </HeaderTemplate>
                <ItemTemplate><asp:TextBox ID="txtCodigo" runat="server" CssClass="texto" ReadOnly="true" Columns="5" Text='<%# Eval("Codigo") %>' /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate>
                    <asp:LinkButton ID="lnkDescripcion" runat="server" CommandName="Descripcion" OnClick="OrdenarPor" Text="Nombre" />
                </HeaderTemplate>
                <ItemTemplate><%# Eval("Descripcion") %></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate>
                    <asp:LinkButton ID="lnkDireccion" runat="server" CommandName="Direccion" OnClick="OrdenarPor" Text="Dirección" />
                </HeaderTemplate>
                <ItemTemplate><%# Eval("Direccion") %></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate>
                    <asp:LinkButton ID="lnkPais" runat="server" CommandName="IdPais" OnClick="OrdenarPor" Text="País" />
                </HeaderTemplate>
                <ItemTemplate>
                    <asp:TextBox ID="txtIdPais" runat="server" CssClass="oculto" Text='<%# Eval("IdPais") %>' />
                    <asp:TextBox ID="txtDescPais" runat="server" CssClass="texto" ReadOnly="true" />
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate>
                    <asp:LinkButton ID="lnkZonaHoraria" runat="server" CommandName="ZonaHoraria" OnClick="OrdenarPor" Text="Zona horaria" />
                </HeaderTemplate>
                <ItemTemplate><%# Eval("ZonaHoraria") %></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
