<%@ Page Language="C#" AutoEventWireup="true" Inherits="Periodicidad" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>GRSalas - Periodicidad</title>
</head>
<body>
    <form id="form1" runat="server">
        <div class="contenido">
            <uc:Toolbar ID="ToolbarEdicion" runat="server" Titulo="Periodicidad" OnSalirClick="Salir_Click" OnGuardarClick="Guardar_Click" />
            <table class="formulario">
                <tr>
                    <td>Hora de inicio</td><td><uc:Hora ID="txtHoraInicio" runat="server" /></td>
                    <td>Hora de fin</td><td><uc:Hora ID="txtHoraFin" runat="server" /></td>
                </tr>
                <tr>
                    <td>Frecuencia</td>
                    <td colspan="3">
                        <asp:DropDownList ID="cboFrecuencia" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cboFrecuencia_SelectedIndexChanged">
                            <asp:ListItem Value="D" Text="Diaria" />
                            <asp:ListItem Value="S" Text="Semanal" />
                            <asp:ListItem Value="M" Text="Mensual" />
                        </asp:DropDownList>
                    </td>
                </tr>
            </table>
            <div id="divDiario" runat="server" class="formulario">
                Cada <uc:Numerico ID="txtIntervaloDias" runat="server" Numero="1" /> días
            </div>
            <div id="divSemanal" runat="server" class="formulario" visible="false">
                Cada <uc:Numerico ID="txtIntervaloSemanas" runat="server" Numero="1" /> semanas el:
                <asp:CheckBox ID="chkLunes" runat="server" Text="lunes" />
                <asp:CheckBox ID="chkMartes" runat="server" Text="martes" />
                <asp:CheckBox ID="chkMiercoles" runat="server" Text="miércoles" />
                <asp:CheckBox ID="chkJueves" runat="server" Text="jueves" />
                <asp:CheckBox ID="chkViernes" runat="server" Text="viernes" />
                <asp:CheckBox ID="chkSabado" runat="server" Text="sábado" />
                <asp:CheckBox ID="chkDomingo" runat="server" Text="domingo" />
            </div>
            <div id="divMensual" runat="server" class="formulario" visible="false">
                <asp:RadioButton ID="rdbMensualOpcion1" runat="server" GroupName="Mensual" Checked="true" Text="El día" onclick="CalcularDatos();" />
                <uc:Numerico ID="txtDiaMes" runat="server" Numero="1" /> de cada
                <uc:Numerico ID="txtIntervaloMesesElDia" runat="server" Numero="1" /> meses<br />
                <asp:RadioButton ID="rdbMensualOpcion2" runat="server" GroupName="Mensual" Text="El" onclick="CalcularDatos();" />
                <asp:DropDownList ID="cboOrdenMes" runat="server">
                    <asp:ListItem Value="1" Text="primer" />
                    <asp:ListItem Value="2" Text="segundo" />
                    <asp:ListItem Value="3" Text="tercer" />
                    <asp:ListItem Value="4" Text="cuarto" />
                    <asp:ListItem Value="-1" Text="último" />
                </asp:DropDownList>
                <asp:DropDownList ID="cboDiasSemana" runat="server">
                    <asp:ListItem Value="1" Text="lunes" />
                    <asp:ListItem Value="2" Text="martes" />
                    <asp:ListItem Value="3" Text="miércoles" />
                    <asp:ListItem Value="4" Text="jueves" />
                    <asp:ListItem Value="5" Text="viernes" />
                    <asp:ListItem Value="6" Text="sábado" />
                    <asp:ListItem Value="7" Text="domingo" />
                </asp:DropDownList>
                de cada <uc:Numerico ID="txtInteravaloMeses" runat="server" Numero="1" /> meses
            </div>
            <table class="formulario">
                <tr>
                    <td>Comienzo</td><td><uc:Fecha ID="dpFechaInicio" runat="server" /></td>
                    <td>Repeticiones</td><td><uc:Numerico ID="txtNumeroRepeticiones" runat="server" Numero="1" /></td>
                    <td>Finaliza el</td><td><asp:TextBox ID="txtFechaFin" runat="server" ReadOnly="true" /></td>
                </tr>
            </table>
        </div>
        <script type="text/javascript">
            // Recalcula el comienzo y el fin de la serie (FNC calcularDatos).
            function CalcularDatos() { EjecutarEvento('calcularDatos', ''); }

            // Guarda la periodicidad tras aceptar el aviso de fines de semana (FNC GuardarSalir).
            function GuardarSalir() { EjecutarEvento('GuardarSalir', ''); }

            // Una caja numérica vacía o no numérica vuelve a 1.
            function ValorDefecto(el) {
                if (el.type == 'text' && !(parseInt(el.value, 10) > 0)) el.value = '1';
            }
        </script>
    </form>
</body>
</html>
