public partial class BuscarUsuarioGesusu
{
    protected global::Includes_Toolbar ToolbarBusqueda;
    protected global::System.Web.UI.WebControls.TextBox txtNombre;
    protected global::System.Web.UI.WebControls.TextBox txtApellido1;
    protected global::System.Web.UI.WebControls.TextBox txtApellido2;
    protected global::System.Web.UI.WebControls.Label lblNumRegistros;
    protected global::System.Web.UI.WebControls.GridView grdBuscar;
}
