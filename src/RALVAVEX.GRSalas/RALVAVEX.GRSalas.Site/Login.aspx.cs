using System;
using System.Configuration;
using System.Web.UI.WebControls;
using RALVAVEX.GRSalas.BC;
using RALVAVEX.GRSalas.BC.Servicios;

/// <summary>
/// Inicio de sesión: el correo de un usuario activo abre la sesión con el token y los países del directorio corporativo
/// y el idioma de sus preferencias (o el idioma por defecto).
/// </summary>
public partial class Login : PageBase
{
    protected TextBox txtEmail;
    protected Label lblMensaje;

    protected void btnEntrar_Click(object sender, EventArgs e)
    {
        USUARIO usuario = USUARIO.BuscarPorEmail(txtEmail.Text.Trim());
        if (usuario == null)
        {
            lblMensaje.Text = "No existe ningún usuario activo con ese correo electrónico.";
            return;
        }
        IServicios servicio = (IServicios)Activator.CreateInstance(Type.GetType(ConfigurationManager.AppSettings["Servicio"], true, true));
        string token = servicio.IniciaSesion(usuario.EMAIL);
        PREFERENCIAS preferencias = new PREFERENCIAS(usuario.EMAIL);

        Session.Clear();
        Session["USUARIO_SESION"] = usuario;
        Session["ID_TOKEN_SESION"] = token;
        Session["PAISES_SESION"] = servicio.BuscaPaises(token);
        Session["IDIOMA"] = preferencias.IDIOMA != null ? preferencias.IDIOMA.COD_IDIOMA : ConfigurationManager.AppSettings["IdiomaPorDefecto"];
        Response.Redirect("Default.aspx");
    }
}
