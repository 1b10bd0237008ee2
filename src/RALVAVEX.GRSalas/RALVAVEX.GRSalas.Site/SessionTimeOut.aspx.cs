/*
 * Shows the session-expired page that BuscarUsuario sends new sessions to; loading does nothing,
 * and its button returns the user to Default.aspx.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class SessionTimeOut : PageBase, System.Web.SessionState.IRequiresSessionState
{
    protected void Page_Load(object sender, EventArgs e)
    {

    }
    protected void btnConectar_Click(object sender, EventArgs e)
    {
        Response.Redirect("Default.aspx");
    }
}
