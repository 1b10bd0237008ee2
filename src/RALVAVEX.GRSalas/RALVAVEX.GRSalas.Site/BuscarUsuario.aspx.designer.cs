public partial class BuscarUsuario
{
    protected global::Includes_Toolbar ToolbarBusqueda;
    protected global::System.Web.UI.WebControls.TextBox txtNombre;
    protected global::System.Web.UI.WebControls.TextBox txtApellidos;
    protected global::System.Web.UI.WebControls.TextBox txtEmail;
    protected global::System.Web.UI.WebControls.CheckBox chkActivo;
    protected global::System.Web.UI.WebControls.Label lblNumRegistros;
    protected global::System.Web.UI.WebControls.GridView grdBuscar;
}
