// Stand-in de Ralsara.Email (librería compartida del fabricante, no disponible): envía con System.Net.Mail según
// <system.net><mailSettings> del web.config; una carpeta de recogida relativa se toma bajo la carpeta de la aplicación.
using System;
using System.IO;
using System.Net;
using System.Net.Mail;

namespace Ralsara.Email
{
    public class smtpMail
    {
        private readonly MailMessage mensaje = new MailMessage();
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
            using (SmtpClient cliente = new SmtpClient())
            {
                if (cliente.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    string carpeta = cliente.PickupDirectoryLocation ?? "App_Data/Correo";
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
