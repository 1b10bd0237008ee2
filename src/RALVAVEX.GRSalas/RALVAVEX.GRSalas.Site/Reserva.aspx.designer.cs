/// <summary>
/// Controles de Reserva.aspx que usa el código.
/// </summary>
public partial class Reserva
{
    protected global::Includes_Toolbar ToolbarEdicion;
    protected global::Includes_Controles_RalsaraTexto txtCodigo;
    protected global::System.Web.UI.WebControls.TextBox txtIdRepeticion;
    protected global::Includes_Controles_RalsaraTexto txtDescripcion;
    protected global::Includes_Controles_RalsaraTexto txtObservaciones;
    protected global::Includes_Controles_RalsaraTexto txtPeticionario;
    protected global::Includes_Controles_RalsaraTexto txtSolicitante;
    protected global::System.Web.UI.WebControls.HiddenField hdnNombreSolicitante;
    protected global::System.Web.UI.WebControls.Button btnSolicitante;
    protected global::System.Web.UI.WebControls.Button btnSolicitanteVaciar;
    protected global::Includes_Controles_RalsaraFecha dpFechaInicio;
    protected global::System.Web.UI.WebControls.TextBox txtFechaFin;
    protected global::System.Web.UI.WebControls.Label lblFechaFin;
    protected global::Includes_Controles_RalsaraHora txtHoraInicio;
    protected global::Includes_Controles_RalsaraHora txtHoraFin;
    protected global::System.Web.UI.WebControls.DropDownList cboPais;
    protected global::System.Web.UI.WebControls.DropDownList cboEdificio;
    protected global::System.Web.UI.WebControls.DropDownList cboSala;
    protected global::System.Web.UI.WebControls.DropDownList cboEstado;
    protected global::System.Web.UI.WebControls.Label lblEstado;
    protected global::System.Web.UI.WebControls.Label lblZonaHoraria;
    protected global::System.Web.UI.WebControls.Image foto;
    protected global::System.Web.UI.WebControls.CheckBox chkVideoconferencia;
    protected global::System.Web.UI.WebControls.CheckBox chkAudiovisual;
    protected global::System.Web.UI.WebControls.Label lblOcupado;
    protected global::System.Web.UI.WebControls.Label lblLibre;
    protected global::System.Web.UI.WebControls.Label lblSeleccionada;
    protected global::System.Web.UI.WebControls.Label lblSeleccionActual;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divPeriodicidad;
    protected global::System.Web.UI.WebControls.Label lblInformePeriodicidad;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divConvocatoria;
    protected global::System.Web.UI.WebControls.HiddenField hiddenIdConvocatoria;
    protected global::System.Web.UI.WebControls.HiddenField hiddenFecha;
    protected global::System.Web.UI.WebControls.HiddenField hiddenIdSala;
    protected global::System.Web.UI.WebControls.HiddenField hiddenHoraInicio;
    protected global::System.Web.UI.WebControls.HiddenField hiddenHoraFin;
    protected global::System.Web.UI.WebControls.GridView grdRecursosSala;
    protected global::System.Web.UI.WebControls.GridView grdAsistentes;
    protected global::System.Web.UI.WebControls.GridView grdSalas;
    protected global::System.Web.UI.WebControls.GridView grdSalasNombre;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divLeyenda;
}
