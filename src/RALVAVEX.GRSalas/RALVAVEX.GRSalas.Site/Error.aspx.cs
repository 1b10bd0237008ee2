/*
 * Shows and reports the last unhandled exception stored for the current user. On first load,
 * Page_Load reads it from the session key "__LAST_ERROR__" or, failing that, from an application
 * entry keyed by the user's identity name plus the same suffix, so the session copy wins when both
 * exist. It fills the error label, mails a report built by CreaStringException through
 * EnvioCorreo, and creates a LogEntry. Both stored copies are then removed, so a later load finds
 * nothing to show.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using RALVAVEX.GRSalas.BC.GEST;
using Resources;
using RALVAVEX.GRSalas.BC;
using RALVAVEX.GRSalas.BC.DAC;
using System.Net.Mail;
using Ralsara.LOG;
using System.Text;
using Ralsara.Email;

public partial class Error : PageBase
{

    protected void Page_Load(object sender, EventArgs e)
    {
        
        Exception ex = null;
    
        String Mensaje = String.Empty;

        if (!Page.IsPostBack)
        {
            if (Session["__LAST_ERROR__"] != null)
            {
                // La session me indica que existe error se saca de la session su valor
                ex = (Exception)Session["__LAST_ERROR__"];
            }
            else if (Application[Context.User.Identity.Name + "__LAST_ERROR__"] != null)
            {
                // La aplicación me indica que existe error se saca de la aplicación su valor
                ex = (Exception)Application[Context.User.Identity.Name + "__LAST_ERROR__"];
            }
            if (ex != null)
            {
                Mensaje = ex.ToString();

                // The comparison is exact and case-sensitive. Only the string "true" shows the
                // full ex.ToString() text. "True" or any other value shows just the word "ERROR ".
                if (System.Configuration.ConfigurationManager.AppSettings["MostrarDetalleError"].ToString() == "true")
                {
                    lblDescError.Text = Mensaje;
                }
                else
                {
                    lblDescError.Text = "ERROR ";
                }
                // Mailing comes before logging. EnvioCorreo catches all its own failures, so a
                // mail problem never stops the log entry below.
                EnvioCorreo(ex);
            }
            if (ex != null)
            {
              
                String usuario = String.Empty;
                // The session is read again here. Without a session user, the log records
                // "Desconocido" instead of an email.
                if (System.Web.HttpContext.Current.Session["USUARIO_SESION"] != null)
                {
                    usuario = ((RALVAVEX.GRSalas.BC.USUARIO)System.Web.HttpContext.Current.Session["USUARIO_SESION"]).EMAIL;                    
                }
                else
                {
                    usuario = "Desconocido";
                }

                String Origen = "";
                String Destino = "";
                // Origin and target are taken only from the inner exception. An exception with no
                // inner one is logged as "Desconocido" and "Desconocida".
                if(ex.InnerException!=null)
                {
                    Origen = ex.InnerException.Source.ToString();
                    Destino = ex.InnerException.TargetSite.ToString();
                }
                else
                {
                    Origen = "Desconocido";
                    Destino = "Desconocida";
                }                
                

              
                LogEntry log = new LogEntry(LogType.Error, System.Configuration.ConfigurationManager.AppSettings["AplicacionNombre"].ToString(), Origen, Destino,usuario, Mensaje);
            }
            // Eliminar la Excepcion Almacenada
            Session.Remove("__LAST_ERROR__");
            // This removal runs on every first load, whether or not an exception was found. Each
            // stored error is therefore displayed, mailed and logged once; postbacks skip the
            // whole block.
            Application.Remove(Context.User.Identity.Name + "__LAST_ERROR__");
        }
    }


    /// <summary>
    /// Sends only when EnviaErrorMail converts to true. Convert.ToBoolean accepts "true" in any
    /// case and returns false for a missing setting. A value it cannot parse, a bad address setting
    /// or an SMTP failure all end in the empty catch, so the error page still renders.
    /// </summary>
    private void EnvioCorreo(Exception ex)
    {

        try
        {
             

            // Comprobar si se debe enviar o
            // no el email;
            if (Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["EnviaErrorMail"]) == true && ex != null)
            {
                smtpMail mail = new smtpMail(System.Configuration.ConfigurationManager.AppSettings["SmtpUsuario"], System.Configuration.ConfigurationManager.AppSettings["SmtpPw"], System.Configuration.ConfigurationManager.AppSettings["ServidorSmtp"]);
                
                MailAddress emailReceptor = new MailAddress(System.Configuration.ConfigurationManager.AppSettings["ErrorMailReceptor"].ToString());
                mail.To.Add(emailReceptor);
                
                mail.From = new MailAddress(System.Configuration.ConfigurationManager.AppSettings["ErrorMailEmisor"].ToString());

                mail.Body = CreaStringException(ex);
                mail.Subject = "Excepcion Lanzada en " + System.Configuration.ConfigurationManager.AppSettings["ErrorMailApliacion"];

                // Intento para enviar el mail con la excepcion al administrador
                mail.SendMail();
                

            }

        }
        catch
        {
            // no hacer nada
        }



    }

    /// <summary>
    /// Builds an HTML body. Each field has a bold label and is separated by pairs of &lt;br /&gt;
    /// tags, with pairs of newlines appended as well. Anything that throws while building, for
    /// example no current HttpContext or session, makes the method return an empty string.
    /// EnvioCorreo would then mail an empty body.
    /// </summary>
    public static String CreaStringException(System.Exception ex)
    {
        StringBuilder Mensaje = new StringBuilder("");
        String add_usuario = "";
        String add_idUsuario = "";
        String retorno;

        try
        {
            // Obtener Datos de Session del Usuario
            RALVAVEX.GRSalas.BC.USUARIO usuario = ((RALVAVEX.GRSalas.BC.USUARIO)System.Web.HttpContext.Current.Session["USUARIO_SESION"]);
            // Without a session user, both id and name stay empty, so that line prints just " - ".
            if (usuario != null)
            {
                add_usuario = usuario.NOMBRE + ' ' + usuario.APELLIDO1 + ' ' + usuario.APELLIDO2;
                add_idUsuario = usuario.ID_USUARIO.ToString();
            }

            // Montar String
            Mensaje.AppendFormat("<b>FECHA / HORA --> </b> {0}{1}{1} ", DateTime.Now, Environment.NewLine);
            Mensaje.AppendFormat("<br /><br /><b>URL --> </b> {0}{1}{1} ", HttpContext.Current.Request.Url, Environment.NewLine);
            Mensaje.AppendFormat("<br /><br /><b>URL ORIGEN --> </b> {0}{1}{1} ", HttpContext.Current.Request.UrlReferrer, Environment.NewLine);
            Mensaje.AppendFormat("<br /><br /><b>DIRECCION HOST ORIGEN --> </b> {0}{1}{1} ", HttpContext.Current.Request.UserHostAddress, Environment.NewLine);
            Mensaje.AppendFormat("<br /><br /><b>NOMBRE HOST ORIGEN --> </b> {0}{1}{1} ", HttpContext.Current.Request.UserHostName, Environment.NewLine);
            // Argument 0 is the id, 1 is the full name and 2 is the newline. For example, id 7
            // gives "7 - " followed by first name and both surnames joined by spaces.
            Mensaje.AppendFormat("<br /><br /><b>Identificador y Usuario --> </b> {0}" + " - " + "{1}{2}{2} ", add_idUsuario, add_usuario, Environment.NewLine);
            Mensaje.AppendFormat("<br /><br /><b>EXCEPCION --> </b> {0}{1}{1} ", ex.ToString(), Environment.NewLine);
            Mensaje.AppendFormat("<br /><br /><b>SOURCE --> </b> {0}{1}{1} ", ex.Source, Environment.NewLine);
            Mensaje.AppendFormat("<br /><br /><b>STRACKTRACE --> </b> {0}{1}{1} ", ex.StackTrace, Environment.NewLine);
            Mensaje.AppendFormat("<br /><br /><b>TARGETSITE --> </b> {0}{1}{1} ", ex.TargetSite, Environment.NewLine);
            Mensaje.AppendFormat("<br /><br /><b>HELPLINK --> </b> {0}{1}{1} ", ex.HelpLink, Environment.NewLine);
            Mensaje.AppendFormat("<br /><br /><b>INNEREXCEPTION --> </b> {0}{1}{1} ", ex.InnerException, Environment.NewLine);

        
           retorno = Mensaje.ToString();


        }
        catch 
        {
            retorno = "";
        }

        return retorno;

    }
}
