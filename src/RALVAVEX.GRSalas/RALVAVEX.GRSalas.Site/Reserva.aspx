<%@ Page Language="C#" AutoEventWireup="true" Inherits="Reserva" MasterPageFile="~/GRSalas.master" %>
<asp:Content ContentPlaceHolderID="Contenido" runat="server">
    <style>
        .celda { height: 18px; cursor: pointer; user-select: none; }
        .celda span { display: block; height: 18px; overflow: hidden; }
        .horas .hora { display: inline-block; width: 59px; font-size: 11px; }
        table.horas th, table.horas td { height: 22px; padding: 0; text-align: left; }
        table.horas td td { border: 0; height: 18px; }
        table.nombres td { height: 22px; padding: 0 4px; }
        .leyenda span { display: inline-block; width: 16px; }
        #listaPersonas { position: absolute; display: none; background: #fff; border: 1px solid #888; max-height: 200px; overflow-y: auto; z-index: 10; }
        #listaPersonas div { padding: 2px 6px; cursor: pointer; }
        #listaPersonas div:hover { background: #dfe6f0; }
    </style>
    <script src="Scripts/Horas.js"></script>
    <script>
        // Cambios de fecha, horas y filtros de sala: recalculan las salas disponibles en el servidor.
        function CalcularSalas(campo) { EjecutarEvento('CalcularSalas', campo); }
        function CalcularPeriodicidad_Salas() { EjecutarEvento('CalcularPeriodicidadSalas', ''); }
        function CalcularPeriodicidadSalas_VideoAudio() { EjecutarEvento('CalcularPeriodicidadSalas_VideoAudio', ''); }
        // Grabación tras confirmar la reserva en fin de semana.
        function GuardarSalir() { EjecutarEvento('GuardarSalir', ''); }
        function GuardarSalirRepeticion() { EjecutarEvento('GuardarSalirRepeticion', ''); }
        // Llamadas de las ventanas emergentes (window.parent): SeleccionarSala, Periodicidad y BuscarUsuarioGesusu.
        function Actualizar() { EjecutarEvento('ActualizarDatos', ''); }
        function ActualizarDatos() { EjecutarEvento('ActualizarDatosPeriodicidad', ''); }
        function ActualizaUsuario(nombre, email) { EjecutarEvento('ActualizarSolicitante', nombre + ',' + email); }

        // Da formato HH:mm a la hora escrita en el campo del evento ("9" → 09:00, "930" → 09:30, "9.5" → 09:05).
        function HoraFormat(e, formato) {
            e = e || window.event;
            var campo = e.target || e.srcElement, v = $.trim(campo.value), h, m;
            if (v == '') return;
            var partes = v.split(/[^0-9]+/);
            if (partes.length > 1) { h = partes[0]; m = partes[1] || '0'; }
            else { h = v.length <= 2 ? v : v.substr(0, v.length - 2); m = v.length <= 2 ? '0' : v.substr(v.length - 2); }
            h = parseInt(h, 10); m = parseInt(m, 10);
            if (h >= 0 && h < 24 && m >= 0 && m < 60)
                campo.value = (h < 10 ? '0' : '') + h + ':' + (m < 10 ? '0' : '') + m;
        }

        // Selección de horas en la rejilla de salas (Scripts/Horas.js): sala, fecha y horas al servidor.
        function SeleccionHoras(celdaInicio, celdaFin) {
            $('[id$=hiddenFecha]').val($('[id$=dpFechaInicio_TextBoxResultado]').val());
            $('[id$=hiddenIdSala]').val(FilaCelda(celdaInicio).find('input[id*=txtIdSala]').val());
            $('[id$=hiddenHoraInicio]').val(HoraCelda(celdaInicio).split('/')[0]);
            $('[id$=hiddenHoraFin]').val(HoraCelda(celdaFin).split('/')[1]);
            EjecutarEvento('ActualizarSalaHorario', '');
        }
        $(function () { colorSeleccionHoras = $('[id$=lblSeleccionada]').css('background-color') || colorSeleccionHoras; });

        // Asistentes: lista de personas (arrayPersonas, "[email]Nombre Apellidos") que contienen lo escrito.
        // arrayPersonas solo llega en la primera carga: se guarda en la sesión del navegador para las siguientes.
        $(function () {
            if (window.arrayPersonas) sessionStorage.setItem('arrayPersonas', JSON.stringify(arrayPersonas));
            $('#listaPersonas').mouseenter(function () { clearTimeout(temporizadorPersonas); }).mouseleave(ocultar_retarda);
        });
        var temporizadorPersonas;
        function AbrirUsuario(fila, campo, txtEmail, txtNombre) {
            var personas = window.arrayPersonas || JSON.parse(sessionStorage.getItem('arrayPersonas') || '[]');
            var texto = campo.value.toLowerCase(), lista = $('#listaPersonas').empty();
            if (texto.length < 2) { lista.hide(); return; }
            $.each(personas, function (i, p) {
                var d = /^\[(.*?)\](.*)$/.exec(p);
                if (d && p.toLowerCase().indexOf(texto) >= 0)
                    $('<div>').text($.trim(d[2]) + ' <' + d[1] + '>').click(function () {
                        txtEmail.value = d[1]; txtNombre.value = $.trim(d[2]); lista.hide();
                    }).appendTo(lista);
            });
            var pos = $(campo).offset();
            if (lista.children().length > 0) lista.css({ left: pos.left, top: pos.top + $(campo).outerHeight() }).show(); else lista.hide();
            clearTimeout(temporizadorPersonas);
        }
        function ocultar_retarda() {
            clearTimeout(temporizadorPersonas);
            temporizadorPersonas = setTimeout(function () { $('#listaPersonas').hide(); }, 1500);
        }
    </script>

    <uc:Toolbar ID="ToolbarEdicion" runat="server" OnSalirClick="Salir_Click" OnGuardarClick="Guardar_Click" OnEliminarClick="Eliminar_Click" />
    <asp:TextBox ID="txtIdRepeticion" runat="server" CssClass="oculto" />
    <asp:HiddenField ID="hdnNombreSolicitante" runat="server" />
    <asp:HiddenField ID="hiddenIdConvocatoria" runat="server" />
    <asp:HiddenField ID="hiddenFecha" runat="server" />
    <asp:HiddenField ID="hiddenIdSala" runat="server" />
    <asp:HiddenField ID="hiddenHoraInicio" runat="server" />
    <asp:HiddenField ID="hiddenHoraFin" runat="server" />
    <div id="listaPersonas"></div>

    <table class="formulario">
        <tr>
            <td>Código</td>
            <td><uc:Texto ID="txtCodigo" runat="server" /></td>
            <td><asp:Label ID="lblEstado" runat="server" Text="Estado" /></td>
            <td>
                <asp:DropDownList ID="cboEstado" runat="server" Enabled="false">
                    <asp:ListItem Value="P" Text="Pendiente" />
                    <asp:ListItem Value="A" Text="Aceptada" />
                    <asp:ListItem Value="C" Text="Cancelada" />
                </asp:DropDownList>
            </td>
        </tr>
        <tr>
            <td>Descripción</td>
            <td colspan="3"><uc:Texto ID="txtDescripcion" runat="server" /></td>
        </tr>
        <tr>
            <td>Peticionario</td>
            <td><uc:Texto ID="txtPeticionario" runat="server" /></td>
            <td>Solicitante</td>
            <td>
                <uc:Texto ID="txtSolicitante" runat="server" />
                <asp:Button ID="btnSolicitante" runat="server" Text="..." ToolTip="Buscar en el directorio" OnClick="btnSolicitante_Click" />
                <asp:Button ID="btnSolicitanteVaciar" runat="server" Text="Yo" ToolTip="Reservo para mí" OnClick="btnSolicitanteVaciar_Click" />
            </td>
        </tr>
        <tr>
            <td>País</td>
            <td><asp:DropDownList ID="cboPais" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboPais_SelectedIndexChanged" /></td>
            <td>Edificio</td>
            <td>
                <asp:DropDownList ID="cboEdificio" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboEdificio_SelectedIndexChanged" />
                <asp:Label ID="lblZonaHoraria" runat="server" />
            </td>
        </tr>
        <tr>
            <td>Fecha</td>
            <td><uc:Fecha ID="dpFechaInicio" runat="server" /></td>
            <td><asp:Label ID="lblFechaFin" runat="server" Text="Fecha fin" /></td>
            <td><asp:TextBox ID="txtFechaFin" runat="server" ReadOnly="true" /></td>
        </tr>
        <tr>
            <td>Hora inicio</td>
            <td><uc:Hora ID="txtHoraInicio" runat="server" /></td>
            <td>Hora fin</td>
            <td><uc:Hora ID="txtHoraFin" runat="server" /></td>
        </tr>
        <tr>
            <td>Sala</td>
            <td>
                <asp:DropDownList ID="cboSala" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboSala_SelectedIndexChanged" />
                <asp:ImageButton ID="imgSeleccionarSala" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/find.png" ToolTip="Seleccionar sala" OnClick="imgSeleccionarSala_Click" />
            </td>
            <td colspan="2">
                <asp:CheckBox ID="chkVideoconferencia" runat="server" Text="Videoconferencia" />
                <asp:CheckBox ID="chkAudiovisual" runat="server" Text="Audiovisual" />
            </td>
        </tr>
        <tr>
            <td></td>
            <td colspan="3"><asp:Image ID="foto" runat="server" Height="120" AlternateText="Foto de la sala" /></td>
        </tr>
        <tr>
            <td>Observaciones</td>
            <td colspan="3"><uc:Texto ID="txtObservaciones" runat="server" /></td>
        </tr>
    </table>

    <div id="divPeriodicidad" runat="server">
        <asp:Button ID="imgAgregarPeriodicidad" runat="server" Text="Periodicidad" OnClick="imgAgregarPeriodicidad_Click1" />
        <asp:Label ID="lblInformePeriodicidad" runat="server" />
    </div>

    <h3>Recursos
        <asp:ImageButton ID="imgAdd" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/add.png" ToolTip="Añadir recurso" OnClick="imgAdd_Click" /></h3>
    <asp:GridView ID="grdRecursosSala" runat="server" AutoGenerateColumns="false" CssClass="rejilla"
        OnRowDataBound="grdRecursosSala_RowDataBound" OnRowDeleting="grdRecursosSala_RowDeleting">
        <Columns>
            <asp:TemplateField HeaderText="Tipo de recurso">
                <ItemTemplate>
                    <asp:DropDownList ID="cboTipoRecurso" runat="server" />
                    <span class="oculto"><uc:Texto ID="txtIdTipoRecurso" runat="server" Text='<%# Eval("ID_TIPO_RECURSO") %>' /></span>
                </ItemTemplate>
            </asp:TemplateField>
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:ImageButton ID="btnBorrar" runat="server" CommandName="Delete" ImageUrl="~/App_Themes/img/ico-16x16/delete.png" ToolTip="Quitar" />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>

    <h3>Asistentes
        <asp:ImageButton ID="imgAddAsistente" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/add.png" ToolTip="Añadir asistente" OnClick="imgAddAsistente_Click" /></h3>
    <div id="divConvocatoria" runat="server">
        <asp:GridView ID="grdAsistentes" runat="server" AutoGenerateColumns="false" CssClass="rejilla"
            OnRowDataBound="grdAsistentes_RowDataBound" OnRowDeleting="grdAsistentes_RowDeleting">
            <Columns>
                <asp:TemplateField HeaderText="Correo electrónico">
                    <ItemTemplate><asp:TextBox ID="txtEmail" runat="server" autocomplete="off" Width="220" Text='<%# Eval("EMAIL_ASISTENTE") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField HeaderText="Nombre">
                    <ItemTemplate><asp:TextBox ID="txtNombreCompleto" runat="server" autocomplete="off" Width="260" Text='<%# Eval("NOMBRE_ASISTENTE") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <ItemTemplate>
                        <asp:ImageButton ID="btnBorrar" runat="server" CommandName="Delete" ImageUrl="~/App_Themes/img/ico-16x16/delete.png" ToolTip="Quitar" />
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
    </div>

    <h3>Disponibilidad de las salas</h3>
    <div id="divLeyenda" runat="server" class="leyenda">
        <asp:Label ID="lblOcupado" runat="server" Text="&nbsp;" /> Ocupada
        <asp:Label ID="lblLibre" runat="server" Text="&nbsp;" /> Libre
        <asp:Label ID="lblSeleccionada" runat="server" Text="&nbsp;" /> Seleccionada
        <asp:Label ID="lblSeleccionActual" runat="server" Text="&nbsp;" /> Selección actual
        <asp:ImageButton ID="imgAbrirSala" runat="server" ImageUrl="~/App_Themes/img/ico-16x16/find.png" ToolTip="Seleccionar sala" OnClick="imgAbrirSala_Click" />
    </div>
    <table>
        <tr>
            <td style="vertical-align: top">
                <asp:GridView ID="grdSalasNombre" runat="server" AutoGenerateColumns="false" CssClass="rejilla nombres">
                    <Columns>
                        <asp:BoundField DataField="Descripcion" HeaderText="Sala" />
                    </Columns>
                </asp:GridView>
            </td>
            <td style="vertical-align: top">
                <div style="overflow-x: auto; max-width: 900px">
                    <asp:GridView ID="grdSalas" runat="server" AutoGenerateColumns="false" CssClass="rejilla horas" OnRowDataBound="grdSalas_RowDataBound">
                        <Columns>
                            <asp:TemplateField>
                                <HeaderTemplate>
                                    <asp:DataList ID="dtlHoras" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow">
                                        <ItemTemplate><span class="hora"><%# Eval("hora") %></span></ItemTemplate>
                                    </asp:DataList>
                                </HeaderTemplate>
                                <ItemTemplate>
                                    <uc:Texto ID="txtSala" runat="server" Text='<%# Eval("Descripcion") %>' />
                                    <input type="hidden" id="txtIdSala" runat="server" value='<%# Eval("Codigo") %>' />
                                    <span class="oculto"><uc:Texto ID="txtHoraIni" runat="server" /><uc:Texto ID="txtHoraFin" runat="server" /></span>
                                    <asp:DataList ID="rptHora" runat="server" RepeatDirection="Horizontal" CellPadding="0" CellSpacing="0" OnItemDataBound="rptHoras_ItemDataBound">
                                        <ItemTemplate>
                                            <asp:Label ID="lblHora" runat="server" Text='<%# Eval("hora") %>' />
                                            <asp:Panel ID="pnl" runat="server" CssClass="celda">
                                                <asp:Label ID="lbl" runat="server" Text="." ToolTip='<%# Eval("hora") %>' />
                                            </asp:Panel>
                                        </ItemTemplate>
                                    </asp:DataList>
                                </ItemTemplate>
                            </asp:TemplateField>
                        </Columns>
                    </asp:GridView>
                </div>
            </td>
        </tr>
    </table>
</asp:Content>
