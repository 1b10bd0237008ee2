/// <summary>
/// Controles de Default.aspx que usa el código de la página.
/// </summary>
public partial class _Default
{
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl paginaPrincipal;
    protected global::System.Web.UI.WebControls.Button btnNuevo;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divMesanjeSinDatos;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl liMisReservas;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl liMisSalas;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl liMisRecursos;
    protected global::System.Web.UI.WebControls.Literal litInfoMisReservas;
    protected global::System.Web.UI.WebControls.Literal litInfoMisSalas;
    protected global::System.Web.UI.WebControls.Literal litInfoMisRecursos;
    protected global::System.Web.UI.WebControls.GridView grdMisReservas;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divMisSalas;
    protected global::System.Web.UI.HtmlControls.HtmlInputButton btnAprobarMisSalas;
    protected global::System.Web.UI.HtmlControls.HtmlInputButton btnRechazarMisSalas;
    protected global::System.Web.UI.WebControls.GridView grdMisSalas;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divMisRecursos;
    protected global::System.Web.UI.HtmlControls.HtmlInputButton btnAprobarMisRecursos;
    protected global::System.Web.UI.WebControls.GridView grdMisRecursos;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl divAbrirSerie;
    protected global::System.Web.UI.WebControls.RadioButtonList rdbAbrirReserva;
}
