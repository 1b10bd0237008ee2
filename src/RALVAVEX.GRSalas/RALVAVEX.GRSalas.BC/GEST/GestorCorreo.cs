using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Mail;
using System.Web;
using Ralsara.Email;

namespace RALVAVEX.GRSalas.BC.GEST
{
    /// <summary>
    /// Gestión de los correos de avisos de las reservas.
    /// </summary>
    internal static class GestorCorreo
    {
        /// <summary>
        /// Envía un correo; si falla, anota el error en Session["listadoErrores"], que muestra la página principal.
        /// </summary>
        internal static void Enviar(string para, string asunto, string cuerpo)
        {
            try
            {
                smtpMail correo = new smtpMail(ConfigurationManager.AppSettings["SmtpUsuario"], ConfigurationManager.AppSettings["SmtpPw"], ConfigurationManager.AppSettings["ServidorSmtp"]);
                correo.To.Add(new MailAddress(para));
                correo.From = new MailAddress(ConfigurationManager.AppSettings["ErrorMailEmisor"]);
                correo.Subject = asunto;
                correo.Body = cuerpo;
                correo.SendMail();
            }
            catch (Exception ex)
            {
                // Outside a web request, or without a session, the error is dropped. Either way
                // the caller never sees an exception from sending.
                if (HttpContext.Current != null && HttpContext.Current.Session != null)
                {
                    // Earlier errors from the same session are kept; the list is created on the
                    // first failure.
                    List<string> errores = HttpContext.Current.Session["listadoErrores"] as List<string> ?? new List<string>();
                    // El aviso se guarda tal cual: la página principal lo escapa al escribirlo en su cadena JavaScript
                    errores.Add(para + ": " + ex.Message);
                    // Written back so that a newly created list is stored in the session.
                    HttpContext.Current.Session["listadoErrores"] = errores;
                }
            }
        }
    }
}
