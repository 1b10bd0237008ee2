public partial class Edificio
{
    protected global::Includes_Toolbar ToolbarEdicion;
    protected global::Includes_Controles_RalsaraTexto txtCodigo;
    protected global::Includes_Controles_RalsaraTexto txtNombre;
    protected global::Includes_Controles_RalsaraTexto txtDireccion;
    protected global::System.Web.UI.WebControls.DropDownList cboPais;
    protected global::System.Web.UI.WebControls.DropDownList cboZonaHoraria;
    protected global::Includes_Controles_RalsaraNumerico txtRepeticionDias;
    protected global::Includes_Controles_RalsaraNumerico txtRepeticionVeces;
    protected global::System.Web.UI.WebControls.CheckBox chkBaja;
}
