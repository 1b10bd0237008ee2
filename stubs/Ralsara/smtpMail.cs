// Stand-in de Ralsara.Email (librería compartida del fabricante, no disponible): envía con System.Net.Mail según
// <system.net><mailSettings> del web.config (que el SmtpClient de Mono no lee por sí mismo); una carpeta de recogida
// relativa se toma bajo la carpeta de la aplicación. El cuerpo se envía como HTML.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Configuration;
using System.Net.Mail;

namespace Ralsara.Email
{
    public class smtpMail
    {
        private readonly MailMessage mensaje = new MailMessage { IsBodyHtml = true };
        private readonly string usuario, password, servidor;

        public smtpMail(string usuario, string password, string servidor)
        {
            this.usuario = usuario;
            this.password = password;
            this.servidor = servidor;
        }

        public MailAddressCollection To { get { return mensaje.To; } }
        public MailAddress From { get { return mensaje.From; } set { mensaje.From = value; } }
        public string Body { get { return mensaje.Body; } set { mensaje.Body = value; } }
        public string Subject { get { return mensaje.Subject; } set { mensaje.Subject = value; } }

        public void SendMail()
        {
            SmtpSection config = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (SmtpClient cliente = new SmtpClient())
            {
                if (config != null && config.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    string carpeta = config.SpecifiedPickupDirectory.PickupDirectoryLocation;
                    cliente.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    if (!Path.IsPathRooted(carpeta))
                        carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, carpeta);
                    Directory.CreateDirectory(carpeta);
                    cliente.PickupDirectoryLocation = carpeta;
                }
                else
                {
                    cliente.Host = servidor;
                    if (!string.IsNullOrEmpty(usuario))
                        cliente.Credentials = new NetworkCredential(usuario, password);
                }
                cliente.Send(mensaje);
            }
        }
    }
}
