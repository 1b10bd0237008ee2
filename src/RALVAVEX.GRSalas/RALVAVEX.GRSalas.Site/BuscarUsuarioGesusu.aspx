<%@ Page Language="C#" AutoEventWireup="true" Inherits="BuscarUsuarioGesusu" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>GRSalas</title>
</head>
<body>
    <form id="form1" runat="server">
        <div class="contenido">
            <uc:Toolbar ID="ToolbarBusqueda" runat="server" OnSalirClick="Salir_Click" OnBuscarClick="Buscar_Click" OnExcelClick="Excel_Click" />
            <table class="filtro">
                <tr>
                    <td>Nombre</td>
                    <td><asp:TextBox ID="txtNombre" runat="server" /></td>
                    <td>Primer apellido</td>
                    <td><asp:TextBox ID="txtApellido1" runat="server" /></td>
                    <td>Segundo apellido</td>
                    <td><asp:TextBox ID="txtApellido2" runat="server" /></td>
                </tr>
            </table>
            <asp:Label ID="lblNumRegistros" runat="server" />
            <asp:GridView ID="grdBuscar" runat="server" CssClass="rejilla" AutoGenerateColumns="false" AllowPaging="true" PageSize="15" GridLines="None"
                OnRowDataBound="grdBuscar_RowDataBound" OnPageIndexChanging="grdBuscar_PageIndexChanging">
                <Columns>
                    <asp:TemplateField HeaderText="Nombre">
                        <ItemTemplate>
                            <asp:TextBox ID="txtCodigo" runat="server" CssClass="oculto" Text='<%# Eval("ID_PERSONA") %>' />
                            <asp:TextBox ID="txtApellido1" runat="server" CssClass="oculto" Text='<%# Eval("APELLIDO1") %>' />
                            <asp:TextBox ID="txtApellido2" runat="server" CssClass="oculto" Text='<%# Eval("APELLIDO2") %>' />
                            <asp:TextBox ID="txtDescripcion" runat="server" CssClass="texto" ReadOnly="true" Width="300" Text='<%# Eval("NOMBRE") %>' />
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Correo electrónico">
                        <ItemTemplate>
                            <asp:TextBox ID="txtEmail" runat="server" CssClass="texto" ReadOnly="true" Width="250" Text='<%# Eval("EMAIL") %>' />
                        </ItemTemplate>
                    </asp:TemplateField>
                </Columns>
            </asp:GridView>
        </div>
    </form>
</body>
</html>
