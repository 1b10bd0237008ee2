public partial class SeleccionarSalaPrueba
{
    protected global::Includes_Toolbar ToolbarEdicion;
    protected global::System.Web.UI.WebControls.DropDownList cboPais;
    protected global::System.Web.UI.WebControls.DropDownList cboEdificio;
    protected global::Includes_Controles_RalsaraFecha dpFechaInicio;
    protected global::Includes_Controles_RalsaraHora txtHoraInicio;
    protected global::Includes_Controles_RalsaraHora txtHoraFin;
    protected global::System.Web.UI.WebControls.GridView grdSalas;
}
