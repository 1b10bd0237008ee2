using System;
using System.Web;

/// <summary>
/// Aplicación GRSalas: un error no controlado se guarda donde lo lee Error.aspx y se envía allí al usuario.
/// </summary>
public class Global : HttpApplication
{
    protected void Application_Error(object sender, EventArgs e)
    {
        Exception ex = Server.GetLastError();
        // Un fichero que no existe responde 404, como el servidor web: no es un error de la aplicación
        if (ex is HttpException && ((HttpException)ex).GetHttpCode() == 404)
        {
            Server.ClearError();
            Response.StatusCode = 404;
            return;
        }
        if (Context.Session != null)
            Session["__LAST_ERROR__"] = ex;
        else
            Application[Context.User.Identity.Name + "__LAST_ERROR__"] = ex;
        Server.ClearError();
        Response.Redirect("~/Error.aspx");
    }
}

namespace ASP
{
    /// <summary>
    /// Clase de la aplicación con el nombre que le da ASP.NET al compilar Global.asax.
    /// </summary>
    public class global_asax : Global
    {
    }
}
