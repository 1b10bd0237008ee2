<%@ Page Language="C#" AutoEventWireup="true" Inherits="BuscarSala" MasterPageFile="~/GRSalas.master" %>
<asp:Content ContentPlaceHolderID="Contenido" runat="server">
    <uc:Toolbar ID="ToolbarBusqueda" runat="server" OnSalirClick="Salir_Click" OnBuscarClick="Buscar_Click" OnNuevoClick="Nuevo_Click" OnExcelClick="Excel_Click" />
    <table class="filtro">
        <tr>
            <td>Sala</td>
            <td><uc:Texto ID="txtSala" runat="server" /></td>
            <td>País</td>
            <td><asp:DropDownList ID="cboPais" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboPais_SelectedIndexChanged" /></td>
            <td>Edificio</td>
            <td><asp:DropDownList ID="cboEdificio" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboEdificio_SelectedIndexChanged" /></td>
        </tr>
        <tr>
            <td>Tipo de sala</td>
            <td>
                <asp:DropDownList ID="cboTipoSala" runat="server">
                    <asp:ListItem Value="" Text="Todos" />
                    <asp:ListItem Value="N" Text="Normal" />
                    <asp:ListItem Value="F" Text="Formación" />
                    <asp:ListItem Value="E" Text="Especial" />
                </asp:DropDownList>
            </td>
            <td>Recurso</td>
            <td><asp:DropDownList ID="cboTipoRecurso" runat="server" /></td>
            <td>Equipamiento</td>
            <td>
                <%-- "a" filtra por videoconferencia y cualquier otro valor por audiovisual (BuscarDatos). --%>
                <asp:DropDownList ID="cboVideoAudio" runat="server">
                    <asp:ListItem Value="" Text="Todos" />
                    <asp:ListItem Value="a" Text="Videoconferencia" />
                    <asp:ListItem Value="v" Text="Audiovisual" />
                </asp:DropDownList>
            </td>
        </tr>
        <tr>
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
                    <asp:LinkButton ID="lnkDescripcion" runat="server" CommandName="Descripcion" OnClick="OrdenarPor" Text="Sala" />
                </HeaderTemplate>
                <ItemTemplate><%# Eval("Descripcion") %></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate>
                    <asp:LinkButton ID="lnkEdificio" runat="server" CommandName="Edificio" OnClick="OrdenarPor" Text="Edificio" />
                </HeaderTemplate>
                <ItemTemplate><%# Eval("Edificio") %></ItemTemplate>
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
                    <asp:LinkButton ID="lnkTipoSala" runat="server" CommandName="TipoSala" OnClick="OrdenarPor" Text="Tipo" />
                </HeaderTemplate>
                <ItemTemplate><asp:TextBox ID="txtTipoSala" runat="server" CssClass="texto" ReadOnly="true" Text='<%# Eval("TipoSala") %>' /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <HeaderTemplate>
                    <asp:LinkButton ID="lnkCapacidad" runat="server" CommandName="Capacidad" OnClick="OrdenarPor" Text="Capacidad" />
                </HeaderTemplate>
                <ItemTemplate><%# Eval("Capacidad") %></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
</asp:Content>
