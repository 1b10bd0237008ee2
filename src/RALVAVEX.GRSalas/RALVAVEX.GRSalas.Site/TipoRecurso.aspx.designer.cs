using System.Security.Principal;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.Profile;
using Resources;



public partial class TipoRecurso {
    
    /// <summary>
    /// ToolbarEdicion control.
    /// </summary>
    /// <remarks>
    /// Campo generado automáticamente.
    /// Para modificarlo, mueva la declaración del campo del archivo de diseñador al archivo de código subyacente.
    /// </remarks>
    protected global::Includes_Toolbar ToolbarEdicion;
    
    /// <summary>
    /// txtCodigo control.
    /// </summary>
    /// <remarks>
    /// Campo generado automáticamente.
    /// Para modificarlo, mueva la declaración del campo del archivo de diseñador al archivo de código subyacente.
    /// </remarks>
    protected global::Includes_Controles_RalsaraTexto txtCodigo;
    
    /// <summary>
    /// chkBaja control.
    /// </summary>
    /// <remarks>
    /// Campo generado automáticamente.
    /// Para modificarlo, mueva la declaración del campo del archivo de diseñador al archivo de código subyacente.
    /// </remarks>
    protected global::System.Web.UI.WebControls.CheckBox chkBaja;
    
    /// <summary>
    /// grdDescripcion control.
    /// </summary>
    /// <remarks>
    /// Campo generado automáticamente.
    /// Para modificarlo, mueva la declaración del campo del archivo de diseñador al archivo de código subyacente.
    /// </remarks>
    protected global::System.Web.UI.WebControls.GridView grdDescripcion;
}
