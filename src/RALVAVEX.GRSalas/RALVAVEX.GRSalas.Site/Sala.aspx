<%@ Page Language="C#" AutoEventWireup="true" Inherits="Sala" MasterPageFile="~/GRSalas.master" %>
<asp:Content ContentPlaceHolderID="Contenido" runat="server">
    <script type="text/javascript">
        // Borrado confirmado de una sala con reservas (setMensajeEliminar, emitido por el servidor).
        function EliminarRegistro() {
            EjecutarEvento('EliminarRegistro', '');
        }
    </script>
    <uc:Toolbar ID="ToolbarEdicion" runat="server" OnSalirClick="Salir_Click" OnGuardarClick="Guardar_Click" OnEliminarClick="Eliminar_Click" />
    <table class="formulario">
        <tr>
            <td>Código</td>
            <td><uc:Texto ID="txtCodigo" runat="server" /></td>
            <td rowspan="8">
                <asp:Image ID="foto" runat="server" ImageUrl="~/App_Themes/img/UI/imagen_no_disponible.png" Width="240" /><br />
                <%-- Abre la ventana de subida (SubirFoto.aspx), que al terminar envía el evento ActualizarFoto. --%>
                <asp:Button ID="imgAbrirSala" runat="server" Text="Cambiar foto" UseSubmitBehavior="false" OnClientClick="AbrirEmergente('SubirFoto.aspx', 120, 420); return false;" />
                <asp:Button ID="imgBorrarFoto" runat="server" Text="Quitar foto" OnClick="imgBorrarFoto_Click" />
            </td>
        </tr>
        <tr><td>Nombre</td><td><uc:Texto ID="txtNombre" runat="server" /></td></tr>
        <tr><td>País</td><td><asp:DropDownList ID="cboPais" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboPais_SelectedIndexChanged" /></td></tr>
        <tr><td>Edificio</td><td><asp:DropDownList ID="cboEdificio" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboEdificio_SelectedIndexChanged" /></td></tr>
        <tr><td>Planta</td><td><uc:Texto ID="txtPlanta" runat="server" /></td></tr>
        <tr>
            <td>Tipo de sala</td>
            <td>
                <%-- Las salas normales no tienen aprobador: el cambio de tipo vuelve al servidor para habilitar el correo. --%>
                <asp:DropDownList ID="cboTipoSala" runat="server" AutoPostBack="true">
                    <asp:ListItem Value="" Text="Seleccione" />
                    <asp:ListItem Value="N" Text="Normal" />
                    <asp:ListItem Value="F" Text="Formación" />
                    <asp:ListItem Value="E" Text="Especial" />
                </asp:DropDownList>
            </td>
        </tr>
        <tr><td>Correo del aprobador</td><td><uc:Texto ID="txtEmailAprobador" runat="server" /></td></tr>
        <tr><td>Capacidad</td><td><uc:Numerico ID="txtCapacidad" runat="server" /></td></tr>
        <tr>
            <td>Repetición</td>
            <td colspan="2">máximo <uc:Numerico ID="txtRepeticionVeces" runat="server" /> veces, hasta <uc:Numerico ID="txtRepeticionDias" runat="server" /> días</td>
        </tr>
        <tr>
            <td></td>
            <td colspan="2">
                <asp:CheckBox ID="chkReservable" runat="server" Text="Reservable" />
                <asp:CheckBox ID="chkReservableFinSemana" runat="server" Text="Reservable en fin de semana" />
                <asp:CheckBox ID="chkAudiovisual" runat="server" Text="Audiovisual" />
                <asp:CheckBox ID="chkVideoConferencia" runat="server" Text="Videoconferencia" />
                <asp:CheckBox ID="chkBaja" runat="server" Text="De baja" />
            </td>
        </tr>
        <tr><td>Observaciones</td><td colspan="2"><uc:Texto ID="txtObservaciones" runat="server" /></td></tr>
    </table>
    <h2>Recursos de la sala</h2>
    <asp:GridView ID="grdRecursosSala" runat="server" CssClass="rejilla" AutoGenerateColumns="false" GridLines="None"
        OnRowDataBound="grdRecursosSala_RowDataBound" OnRowDeleting="grdRecursosSala_RowDeleting">
        <Columns>
            <asp:TemplateField HeaderText="Tipo de recurso">
                <ItemTemplate>
                    <asp:DropDownList ID="cboTipoRecurso" runat="server" />
                    <%-- Tipo guardado (vacío en una fila nueva o sin tipo), que RowDataBound selecciona en la lista. --%>
                    <span class="oculto"><uc:Texto ID="txtIdTipoRecurso" runat="server" Text='<%# (int)Eval("ID_TIPO_RECURSO") > 0 ? Eval("ID_TIPO_RECURSO").ToString() : "" %>' /></span>
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField HeaderText="Correo del aprobador">
                <ItemTemplate><uc:Texto ID="txtEmailResponsable" runat="server" Text='<%# Eval("EMAIL_RESPONSABLE") %>' /></ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <ItemTemplate><asp:ImageButton ID="imgBorrarRecurso" runat="server" CommandName="Delete" ImageUrl="~/App_Themes/img/ico-16x16/delete.png" ToolTip="Quitar" /></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
    <asp:ImageButton ID="imgAdd" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/add.png" ToolTip="Añadir recurso" OnClick="imgAdd_Click" />
</asp:Content>
