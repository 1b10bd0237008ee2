<%@ Page Language="C#" AutoEventWireup="true" Inherits="SeleccionarSalaPrueba" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>GRSalas</title>
    <style type="text/css">
        .leyenda .muestra { display: inline-block; width: 16px; margin-left: 10px; }
        .horario { overflow-x: auto; width: 1000px; }
        .horario td { white-space: nowrap; }
        .horario table.rejilla td td, .horario table.rejilla th td { padding: 0; border: 0; }
        .filtro input.fecha { width: 90px; }
        .filtro input.hora { width: 50px; }
        #ToolbarEdicion_BotonReservar, #ToolbarEdicion_LinkReservar { display: none; }
        .hora-cabecera { width: 59px; font-size: 11px; text-align: left; }
        .celda-hora { height: 18px; cursor: pointer; user-select: none; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <div class="contenido">
            <uc:Toolbar ID="ToolbarEdicion" runat="server" OnSalirClick="Salir_Click" />
            <table class="filtro">
                <tr>
                    <td>País</td>
                    <td><asp:DropDownList ID="cboPais" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboPais_SelectedIndexChanged" /></td>
                    <td>Edificio</td>
                    <td><asp:DropDownList ID="cboEdificio" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboEdificio_SelectedIndexChanged" /></td>
                    <td>Fecha</td>
                    <td><uc:Fecha ID="dpFechaInicio" runat="server" /></td>
                    <td>Hora inicio</td>
                    <td><uc:Hora ID="txtHoraInicio" runat="server" /></td>
                    <td>Hora fin</td>
                    <td><uc:Hora ID="txtHoraFin" runat="server" /></td>
                </tr>
            </table>
            <div class="leyenda">
                <span class="muestra" style="background-color: Red">&nbsp;</span> Ocupado
                <span class="muestra" style="background-color: Green">&nbsp;</span> Libre
            </div>
            <div class="horario">
                <asp:GridView ID="grdSalas" runat="server" ClientIDMode="AutoID" CssClass="rejilla" AutoGenerateColumns="false" GridLines="None" RowStyle-CssClass="fila-sala"
                    OnRowDataBound="grdSalas_RowDataBound" OnSelectedIndexChanged="grdSalas_SelectedIndexChanged">
                    <Columns>
                        <asp:TemplateField HeaderText="Sala">
                            <ItemTemplate>
                                <uc:Texto ID="txtSala" runat="server" Text='<%# Eval("DESC_SALA") %>' />
                                <span class="oculto">
                                    <uc:Texto ID="txtIdSala" runat="server" Text='<%# Eval("ID_SALA") %>' />
                                    <uc:Texto ID="txtHoraIni" runat="server" Text='<%# Eval("HORA_INI") %>' />
                                    <uc:Texto ID="txtMinIni" runat="server" Text='<%# Eval("MIN_INI") %>' />
                                    <uc:Texto ID="txtHoraFin" runat="server" Text='<%# Eval("HORA_FIN") %>' />
                                    <uc:Texto ID="txtMinFin" runat="server" Text='<%# Eval("MIN_FIN") %>' />
                                    <asp:LinkButton ID="btnSeleccionar" runat="server" CommandName="Select" CssClass="seleccionar" />
                                </span>
                            </ItemTemplate>
                        </asp:TemplateField>
                        <asp:TemplateField>
                            <HeaderTemplate>
                                <asp:DataList ID="dtlHoras" runat="server" RepeatDirection="Horizontal" CellPadding="0" CellSpacing="0" ItemStyle-CssClass="hora-cabecera">
                                    <ItemTemplate><%# Eval("hora") %></ItemTemplate>
                                </asp:DataList>
                            </HeaderTemplate>
                            <ItemTemplate>
                                <asp:DataList ID="rptHora" runat="server" RepeatDirection="Horizontal" CellPadding="0" CellSpacing="0" OnItemDataBound="rptHoras_ItemDataBound">
                                    <ItemTemplate>
                                        <asp:Label ID="lblHora" runat="server" Text='<%# Eval("hora") %>' />
                                        <asp:Panel ID="pnl" runat="server" CssClass="celda-hora"><asp:Label ID="lbl" runat="server" Text="&nbsp;" ToolTip='<%# Eval("hora") %>' /></asp:Panel>
                                    </ItemTemplate>
                                </asp:DataList>
                            </ItemTemplate>
                        </asp:TemplateField>
                    </Columns>
                </asp:GridView>
            </div>
        </div>
        <script type="text/javascript" src="Scripts/Horas.js"></script>
        <script type="text/javascript">
            // Recalcula las salas al cambiar la fecha.
            function CalcularSalas() {
                EjecutarEvento('CalcularSalas', '');
            }
            // Fin de la selección de horas (Scripts/Horas.js): horas de las celdas y selección de la sala de su fila.
            function SeleccionHoras(celdaInicio, celdaFin) {
                $('#txtHoraInicio_TextBoxResultado').val(HoraCelda(celdaInicio).split('/')[0]);
                $('#txtHoraFin_TextBoxResultado').val(HoraCelda(celdaFin).split('/')[1]);
                FilaCelda(celdaInicio).find('a.seleccionar')[0].click();
            }
        </script>
    </form>
</body>
</html>
