/// <summary>
/// Controles de Periodicidad.aspx que usa el código subyacente.
/// </summary>
public partial class Periodicidad
{
    protected global::Includes_Toolbar ToolbarEdicion;
    protected global::Includes_Controles_RalsaraHora txtHoraInicio;
    protected global::Includes_Controles_RalsaraHora txtHoraFin;
    protected global::System.Web.UI.WebControls.DropDownList cboFrecuencia;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divDiario;
    protected global::Includes_Controles_RalsaraNumerico txtIntervaloDias;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divSemanal;
    protected global::Includes_Controles_RalsaraNumerico txtIntervaloSemanas;
    protected global::System.Web.UI.WebControls.CheckBox chkLunes;
    protected global::System.Web.UI.WebControls.CheckBox chkMartes;
    protected global::System.Web.UI.WebControls.CheckBox chkMiercoles;
    protected global::System.Web.UI.WebControls.CheckBox chkJueves;
    protected global::System.Web.UI.WebControls.CheckBox chkViernes;
    protected global::System.Web.UI.WebControls.CheckBox chkSabado;
    protected global::System.Web.UI.WebControls.CheckBox chkDomingo;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divMensual;
    protected global::System.Web.UI.WebControls.RadioButton rdbMensualOpcion1;
    protected global::Includes_Controles_RalsaraNumerico txtDiaMes;
    protected global::Includes_Controles_RalsaraNumerico txtIntervaloMesesElDia;
    protected global::System.Web.UI.WebControls.RadioButton rdbMensualOpcion2;
    protected global::System.Web.UI.WebControls.DropDownList cboOrdenMes;
    protected global::System.Web.UI.WebControls.DropDownList cboDiasSemana;
    protected global::Includes_Controles_RalsaraNumerico txtInteravaloMeses;
    protected global::Includes_Controles_RalsaraFecha dpFechaInicio;
    protected global::Includes_Controles_RalsaraNumerico txtNumeroRepeticiones;
    protected global::System.Web.UI.WebControls.TextBox txtFechaFin;
}
