<%@ Page Language="C#" AutoEventWireup="true" Inherits="BuscarUsuario" MasterPageFile="~/GRSalas.master" %>
<asp:Content ContentPlaceHolderID="Contenido" runat="server">
    <uc:Toolbar ID="ToolbarBusqueda" runat="server" OnSalirClick="Salir_Click" OnBuscarClick="Buscar_Click" OnNuevoClick="Nuevo_Click" OnExcelClick="Excel_Click" />
    <table class="filtro">
        <tr>
            <td>Nombre</td><td><asp:TextBox ID="txtNombre" runat="server" /></td>
            <td>Apellidos</td><td><asp:TextBox ID="txtApellidos" runat="server" /></td>
        </tr>
        <tr>
            <td>E-mail</td><td><asp:TextBox ID="txtEmail" runat="server" /></td>
            <td colspan="2"><asp:CheckBox ID="chkActivo" runat="server" Text="Activo" Checked="true" /></td>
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
                    <asp:LinkButton ID="lnkNombre" runat="server" CommandName="Nombre" OnClick="OrdenarPor" Text="Nombre" />
                </HeaderTemplate>
                <ItemTemplate><%# Eval("Nombre") %></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate>
                    <asp:LinkButton ID="lnkApellidos" runat="server" CommandName="Apellidos" OnClick="OrdenarPor" Text="Apellidos" />
                </HeaderTemplate>
                <ItemTemplate><%# Eval("Apellidos") %></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate>
                    <asp:LinkButton ID="lnkEmail" runat="server" CommandName="Email" OnClick="OrdenarPor" Text="E-mail" />
                </HeaderTemplate>
                <ItemTemplate><%# Eval("Email") %></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
