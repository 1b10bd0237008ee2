<%@ Page Language="C#" AutoEventWireup="true" Inherits="_Default" MasterPageFile="~/GRSalas.master" %>
<asp:Content ID="cntDefault" ContentPlaceHolderID="Contenido" runat="server">
<style>
    ul.pestanas { list-style: none; margin: 0; padding: 0; border-bottom: 2px solid #2b4c7e; overflow: hidden; }
    ul.pestanas li { float: left; margin-right: 4px; padding: 5px 12px; background: #dfe6f0; cursor: pointer; }
    ul.pestanas li.activa { background: #2b4c7e; }
    ul.pestanas li.activa a { color: #fff; }
    ul.pestanas a { text-decoration: none; color: #222; }
</style>
<div id="paginaPrincipal" runat="server">
    <div class="toolbar">
        <h1>Inicio</h1>
        <div class="botones"><asp:Button ID="btnNuevo" runat="server" OnClick="btnNuevo_Click" /></div>
    </div>
    <div id="divMesanjeSinDatos" runat="server" visible="false" class="mensaje">No tiene reservas ni solicitudes pendientes de aprobar.</div>
    <ul id="pestanas" class="pestanas">
        <li id="liMisReservas" runat="server" visible="false" data-pestana="MisReservas"><a href="#"><asp:Literal ID="litInfoMisReservas" runat="server" /></a></li>
        <li id="liMisSalas" runat="server" visible="false" data-pestana="MisSalas"><a href="#"><asp:Literal ID="litInfoMisSalas" runat="server" /></a></li>
        <li id="liMisRecursos" runat="server" visible="false" data-pestana="MisRecursos"><a href="#"><asp:Literal ID="litInfoMisRecursos" runat="server" /></a></li>
    </ul>

    <%-- Mis reservas: la fila abre la reserva --%>
    <div class="panel" data-pestana="MisReservas">
        <asp:GridView ID="grdMisReservas" runat="server" CssClass="rejilla" AutoGenerateColumns="false" AllowPaging="true" PageSize="10"
            OnRowDataBound="grdMisReservas_RowDataBound" OnPageIndexChanging="grdMisReservas_PageIndexChanging">
            <Columns>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkFecha" runat="server" CommandName="FECHA" OnClick="OrdenarPor" Text="Fecha" />
                    </HeaderTemplate>
                    <ItemTemplate>
                        <span class="oculto"><uc:Texto ID="txtReserva" runat="server" Text='<%# Eval("ID_RESERVA") %>' /><uc:Texto ID="txtRepeticion" runat="server" Text='<%# Eval("ID_REPETICION") %>' /></span>
                        <uc:Texto ID="txtFecha" runat="server" Text='<%# Eval("FECHA") %>' />
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkHoraInicio" runat="server" CommandName="HORA_INI" OnClick="OrdenarPor" Text="Inicio" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtHoraInicio" runat="server" Text='<%# Eval("HORA_INI") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkHoraFin" runat="server" CommandName="HORA_FIN" OnClick="OrdenarPor" Text="Fin" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtHoraFin" runat="server" Text='<%# Eval("HORA_FIN") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkDescripcion" runat="server" CommandName="DESCRIPCION" OnClick="OrdenarPor" Text="Descripción" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtDescripcion" runat="server" Text='<%# Eval("DESCRIPCION") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkSala" runat="server" CommandName="DESC_SALA" OnClick="OrdenarPor" Text="Sala" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtSala" runat="server" Text='<%# Eval("DESC_SALA") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkEdificio" runat="server" CommandName="DESC_EDIFICIO" OnClick="OrdenarPor" Text="Edificio" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtEdificio" runat="server" Text='<%# Eval("DESC_EDIFICIO") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkPais" runat="server" CommandName="ID_PAIS" OnClick="OrdenarPor" Text="País" />
                    </HeaderTemplate>
                    <ItemTemplate>
                        <span class="oculto"><uc:Texto ID="txtIdPais" runat="server" Text='<%# Eval("ID_PAIS") %>' /></span>
                        <uc:Texto ID="txtDescPais" runat="server" />
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkEstado" runat="server" CommandName="ESTADO" OnClick="OrdenarPor" Text="Estado" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtEstado" runat="server" Text='<%# Eval("ESTADO") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkResponsableSala" runat="server" CommandName="RESPONSABLE_SALA" OnClick="OrdenarPor" Text="Responsable de la sala" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtResponsableSala" runat="server" Text='<%# Eval("RESPONSABLE_SALA") %>' /></ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
    </div>

    <%-- Reservas de las salas de las que soy responsable: aprobar o rechazar las marcadas; la fila (salvo la casilla) abre la reserva --%>
    <div id="divMisSalas" runat="server" class="panel" data-pestana="MisSalas">
        <div class="botones">
            <input id="btnAprobarMisSalas" runat="server" type="button" value="Aprobar" onclick="EjecutarEvento('AprobarMisReservasSalas', '');" />
            <input id="btnRechazarMisSalas" runat="server" type="button" value="Rechazar" onclick="EjecutarEvento('RechazarMisReservasSalas', '');" />
        </div>
        <asp:GridView ID="grdMisSalas" runat="server" CssClass="rejilla" AutoGenerateColumns="false" AllowPaging="true" PageSize="10"
            OnRowDataBound="grdMisSalas_RowDataBound" OnPageIndexChanging="grdMisSalas_PageIndexChanging">
            <Columns>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkFecha" runat="server" CommandName="FECHA" OnClick="MisSalasOrdenarPor" Text="Fecha" />
                    </HeaderTemplate>
                    <ItemTemplate>
                        <span class="oculto"><uc:Texto ID="txtReserva" runat="server" Text='<%# Eval("ID_RESERVA") %>' /><uc:Texto ID="txtRepeticion" runat="server" Text='<%# Eval("ID_REPETICION") %>' /></span>
                        <uc:Texto ID="txtFecha" runat="server" Text='<%# Eval("FECHA") %>' />
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkHoraInicio" runat="server" CommandName="HORA_INI" OnClick="MisSalasOrdenarPor" Text="Inicio" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtHoraInicio" runat="server" Text='<%# Eval("HORA_INI") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkHoraFin" runat="server" CommandName="HORA_FIN" OnClick="MisSalasOrdenarPor" Text="Fin" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtHoraFin" runat="server" Text='<%# Eval("HORA_FIN") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkDescripcion" runat="server" CommandName="DESCRIPCION" OnClick="MisSalasOrdenarPor" Text="Descripción" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtDescripcion" runat="server" Text='<%# Eval("DESCRIPCION") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkSolicitante" runat="server" CommandName="SOLICITANTE" OnClick="MisSalasOrdenarPor" Text="Solicitante" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtSolicitante" runat="server" Text='<%# Eval("SOLICITANTE") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkSala" runat="server" CommandName="DESC_SALA" OnClick="MisSalasOrdenarPor" Text="Sala" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtSala" runat="server" Text='<%# Eval("DESC_SALA") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkPais" runat="server" CommandName="ID_PAIS" OnClick="MisSalasOrdenarPor" Text="País" />
                    </HeaderTemplate>
                    <ItemTemplate>
                        <span class="oculto"><uc:Texto ID="txtIdPais" runat="server" Text='<%# Eval("ID_PAIS") %>' /></span>
                        <uc:Texto ID="txtDescPais" runat="server" />
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:Literal ID="litSeleccionar" runat="server" Text="Selec." />
                    </HeaderTemplate>
                    <ItemTemplate><asp:CheckBox ID="chkSeleccionar" runat="server" /></ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
    </div>

    <%-- Recursos pedidos de los que soy responsable: aprobar los marcados --%>
    <div id="divMisRecursos" runat="server" class="panel" data-pestana="MisRecursos">
        <div class="botones">
            <input id="btnAprobarMisRecursos" runat="server" type="button" value="Aprobar" onclick="EjecutarEvento('AprobarMisReservasRecursos', '');" />
        </div>
        <asp:GridView ID="grdMisRecursos" runat="server" CssClass="rejilla" AutoGenerateColumns="false" AllowPaging="true" PageSize="10"
            OnRowDataBound="grdMisRecursos_RowDataBound" OnPageIndexChanging="grdMisRecursos_PageIndexChanging">
            <Columns>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkFecha" runat="server" CommandName="FECHA" OnClick="MisRecursosOrdenarPor" Text="Fecha" />
                    </HeaderTemplate>
                    <ItemTemplate>
                        <span class="oculto"><uc:Texto ID="txtReserva" runat="server" Text='<%# Eval("ID_RESERVA") %>' /><uc:Texto ID="txtRepeticion" runat="server" Text='<%# Eval("ID_REPETICION") %>' /><uc:Texto ID="txtIdTipoRecurso" runat="server" Text='<%# Eval("ID_TIPO_RECURSO") %>' /></span>
                        <uc:Texto ID="txtFecha" runat="server" Text='<%# Eval("FECHA") %>' />
                    </ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkHoraInicio" runat="server" CommandName="HORA_INI" OnClick="MisRecursosOrdenarPor" Text="Inicio" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtHoraInicio" runat="server" Text='<%# Eval("HORA_INI") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkHoraFin" runat="server" CommandName="HORA_FIN" OnClick="MisRecursosOrdenarPor" Text="Fin" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtHoraFin" runat="server" Text='<%# Eval("HORA_FIN") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkRecurso" runat="server" CommandName="DESC_TIPO_RECURSO" OnClick="MisRecursosOrdenarPor" Text="Recurso" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtRecurso" runat="server" Text='<%# Eval("DESC_TIPO_RECURSO") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkDescripcion" runat="server" CommandName="DESCRIPCION" OnClick="MisRecursosOrdenarPor" Text="Descripción" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtDescripcion" runat="server" Text='<%# Eval("DESCRIPCION") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkSolicitante" runat="server" CommandName="SOLICITANTE" OnClick="MisRecursosOrdenarPor" Text="Solicitante" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtSolicitante" runat="server" Text='<%# Eval("SOLICITANTE") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:LinkButton ID="lnkSala" runat="server" CommandName="DESC_SALA" OnClick="MisRecursosOrdenarPor" Text="Sala" />
                    </HeaderTemplate>
                    <ItemTemplate><uc:Texto ID="txtSala" runat="server" Text='<%# Eval("DESC_SALA") %>' /></ItemTemplate>
                </asp:TemplateField>
                <asp:TemplateField>
                    <HeaderTemplate>
                        <asp:Literal ID="litSeleccionar" runat="server" Text="Selec." />
                    </HeaderTemplate>
                    <ItemTemplate><asp:CheckBox ID="chkSeleccionar" runat="server" /></ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>
    </div>
</div>

<%-- Reserva de una serie: abrir la serie completa o solo la repetición pulsada --%>
<div id="divAbrirSerie" runat="server" visible="false">
    <div class="toolbar"><h1>Reserva periódica</h1></div>
    <p>La reserva forma parte de una serie. ¿Qué desea abrir?</p>
    <asp:RadioButtonList ID="rdbAbrirReserva" runat="server">
        <asp:ListItem Value="1" Text="La serie completa" />
        <asp:ListItem Value="0" Text="Solo esta repetición" Selected="True" />
    </asp:RadioButtonList>
    <asp:Button ID="btnAceptar" runat="server" Text="Aceptar" OnClick="btnAceptar_Click" />
    <asp:Button ID="btnCancelar" runat="server" Text="Cancelar" OnClick="btnCancelar_Click" />
</div>

<script type="text/javascript">
    // Pestaña a mostrar: posición entre los paneles presentes ("Mis reservas" es siempre la 0); el servidor la cambia
    // con un script de inicio "idTabSeleccionado = n;".
    var idTabSeleccionado = 0;

    function FilaSeleccionadaMisReservas(fila) {
        EjecutarEvento('filaSeleccionadaMisReservas', fila);
    }

    function FilaSeleccionadaMisSalas(fila) {
        EjecutarEvento('filaSeleccionadaMisSalas', fila);
    }

    function MostrarPestana(nombre) {
        $('#pestanas li').removeClass('activa').filter('[data-pestana=' + nombre + ']').addClass('activa');
        $('.panel').hide().filter('[data-pestana=' + nombre + ']').show();
    }

    $(function () {
        $('#pestanas li').click(function () { MostrarPestana($(this).attr('data-pestana')); return false; });
        var nombre = $('.panel').eq(idTabSeleccionado).attr('data-pestana');
        if ($('#pestanas li[data-pestana=' + nombre + ']').length == 0)
            nombre = $('#pestanas li').first().attr('data-pestana');
        MostrarPestana(nombre);
    });
</script>
</asp:Content>
