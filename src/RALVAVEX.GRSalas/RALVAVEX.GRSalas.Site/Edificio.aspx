<%@ Page Language="C#" AutoEventWireup="true" Inherits="Edificio" MasterPageFile="~/GRSalas.master" %>
<asp:Content ContentPlaceHolderID="Contenido" runat="server">
    <script type="text/javascript">
        // Borrado confirmado de un edificio con salas (setMensajeEliminar).
        function EliminarRegistro() { EjecutarEvento('EliminarRegistro', ''); }
    </script>
    <uc:Toolbar ID="ToolbarEdicion" runat="server" OnSalirClick="Salir_Click" OnGuardarClick="Guardar_Click" OnEliminarClick="Eliminar_Click" />
    <table class="formulario">
        <tr><td>Código</td><td><uc:Texto ID="txtCodigo" runat="server" /></td></tr>
        <tr><td>Nombre</td><td><uc:Texto ID="txtNombre" runat="server" /></td></tr>
        <tr><td>Dirección</td><td><uc:Texto ID="txtDireccion" runat="server" /></td></tr>
        <tr><td>País</td><td><asp:DropDownList ID="cboPais" runat="server" /></td></tr>
        <tr><td>Zona horaria</td><td><asp:DropDownList ID="cboZonaHoraria" runat="server" /></td></tr>
        <tr><td>Días máximos de repetición</td><td><uc:Numerico ID="txtRepeticionDias" runat="server" /></td></tr>
        <tr><td>Repeticiones máximas</td><td><uc:Numerico ID="txtRepeticionVeces" runat="server" /></td></tr>
        <tr><td>De baja</td><td><asp:CheckBox ID="chkBaja" runat="server" /></td></tr>
    </table>
</asp:Content>
