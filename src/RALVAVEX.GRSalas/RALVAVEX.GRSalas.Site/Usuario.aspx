<%@ Page Language="C#" AutoEventWireup="true" Inherits="Usuario" MasterPageFile="~/GRSalas.master" %>
<asp:Content ContentPlaceHolderID="Contenido" runat="server">
    <uc:Toolbar ID="ToolbarEdicion" runat="server" OnSalirClick="Salir_Click" OnGuardarClick="Guardar_Click" OnEliminarClick="Eliminar_Click" />
    <table class="formulario">
        <tr><td>Código</td><td><uc:Texto ID="txtCodigo" runat="server" /></td></tr>
        <tr><td>Nombre</td><td><uc:Texto ID="txtNombre" runat="server" /></td></tr>
        <tr><td>Primer apellido</td><td><uc:Texto ID="txtApellido1" runat="server" /></td></tr>
        <tr><td>Segundo apellido</td><td><uc:Texto ID="txtApellido2" runat="server" /></td></tr>
        <tr><td>E-mail</td><td><uc:Texto ID="txtEmail" runat="server" /></td></tr>
        <tr><td>Activo</td><td><asp:CheckBox ID="chkActivo" runat="server" Checked="true" /></td></tr>
        <tr><td>Observaciones</td><td><uc:Texto ID="txtObservaciones" runat="server" /></td></tr>
    </table>
</asp:Content>
