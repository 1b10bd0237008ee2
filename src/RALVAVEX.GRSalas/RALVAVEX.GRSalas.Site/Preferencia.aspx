<%@ Page Language="C#" AutoEventWireup="true" Inherits="Preferencia" MasterPageFile="~/GRSalas.master" %>
<asp:Content ContentPlaceHolderID="Contenido" runat="server">
    <uc:Toolbar ID="ToolbarEdicion" runat="server" OnSalirClick="Salir_Click" OnGuardarClick="Guardar_Click" OnEliminarClick="Eliminar_Click" />
    <table class="formulario">
        <tr><td>Usuario</td><td><uc:Texto ID="txtUsuario" runat="server" Enabled="false" /></td></tr>
        <tr>
            <td>País</td>
            <td><asp:DropDownList ID="cboPais" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboPais_SelectedIndexChanged" /></td>
        </tr>
        <tr>
            <td>Edificio</td>
            <td><asp:DropDownList ID="cboEdificio" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboEdificio_SelectedIndexChanged" /></td>
        </tr>
        <tr><td>Sala</td><td><asp:DropDownList ID="cboSala" runat="server" /></td></tr>
        <tr><td>Zona horaria</td><td><asp:DropDownList ID="cboZonaHoraria" runat="server" /></td></tr>
        <tr><td>Idioma</td><td><asp:DropDownList ID="cboIdioma" runat="server" /></td></tr>
    </table>
</asp:Content>
