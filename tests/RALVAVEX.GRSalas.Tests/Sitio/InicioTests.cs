/*
 * Checks how users enter the site. A logged-in session lands on Default.aspx, and an unknown email
 * stays on Login.aspx with its message. A second login in the same Navegador lists its own
 * company's users. An unhandled exception goes to Error.aspx, while a missing file answers 404
 * without writing mail. Each test opens its own Navegador.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using RALVAVEX.GRSalas.BC;
using Xunit;

namespace RALVAVEX.GRSalas.Tests
{
    [Collection("Sitio")]
    public class InicioTests
    {
        [Fact]
        public void ConCorreoDeUsuarioActivoLlegaAlInicio()
        {
            Navegador n = Navegador.Conectado();
            Assert.EndsWith("/Default.aspx", n.UrlActual.AbsolutePath);
            Assert.Contains("value=\"Nueva reserva\"", n.Html);
        }

        [Fact]
        public void ConCorreoDesconocidoSeQuedaEnLoginConSuMensaje()
        {
            var n = new Navegador();
            // Sin sesión, una página de otra carpeta vuelve al Login.aspx del sitio
            n.Get("Includes/ExcelReport.aspx");
            // Without a session, a page in another folder redirects to the site's Login.aspx.
            Assert.EndsWith("/Login.aspx", n.UrlActual.AbsolutePath);
            // Posts the login form with an email that belongs to no active user.
            n.Post(new Dictionary<string, string> { { "txtEmail", "nadie@grsalas.es" }, { "btnEntrar", "Entrar" } });
            Assert.EndsWith("/Login.aspx", n.UrlActual.AbsolutePath);
            Assert.Contains("No existe ningún usuario activo", n.Html);
        }

        [Fact]
        public void OtroUsuarioEnElMismoNavegadorNoHeredaLaSesionDelAnterior()
        {
            const string joao = "joao.silva@grsalas.pt";
            // The second user is created only when absent, so repeated runs reuse the same record.
            if (USUARIO.BuscarPorEmail(joao) == null)
                new USUARIO { NOMBRE = "João", APELLIDO1 = "Silva", APELLIDO2 = "Costa", EMAIL = joao, ACTIVO = true }.Guardar();
            Navegador n = Navegador.Conectado();
            // Visiting Reserva.aspx leaves state in the first user's session before the second
            // user logs in.
            n.Get("Reserva.aspx");

            n.Get("Login.aspx");
            n.Post(new Dictionary<string, string> { { "txtEmail", joao }, { "btnEntrar", "Entrar" } });
            n.Get("BuscarUsuarioGesusu.aspx");
            // Las personas de la empresa de João (351), no las de Ana (34)
            Assert.Equal(new[] { joao, "marta.sanchez@grsalas.es" }, BuscarUsuarioGesusuTests.Valores(n.Html, "txtEmail").OrderBy(c => c));
        }

        [Fact]
        public void UnErrorNoControladoLlegaAErrorConSuDetalle()
        {
            string carpeta = Path.Combine(SitioFixture.Raiz, "src/RALVAVEX.GRSalas/RALVAVEX.GRSalas.Site/App_Data/Correo");
            // Counts the files in the site's App_Data/Correo folder before and after the 404, so
            // any new file would reveal a written mail; a missing folder counts as zero.
            int correos = Directory.Exists(carpeta) ? Directory.GetFiles(carpeta).Length : 0;
            Navegador n = Navegador.Conectado();
            // Un fichero que no existe responde 404, sin pasar por Error.aspx ni enviar correo
            n.Get("favicon.ico");
            Assert.Equal(HttpStatusCode.NotFound, n.Estado);
            Assert.Equal(correos, Directory.Exists(carpeta) ? Directory.GetFiles(carpeta).Length : 0);

            n.Get("Default.aspx");
            // A non-numeric row index raises a FormatException, which sends the browser to
            // Error.aspx with the exception detail.
            n.Evento("filaSeleccionadaMisReservas", "no-es-un-numero");
            Assert.EndsWith("/Error.aspx", n.UrlActual.AbsolutePath);
            Assert.Contains("FormatException", n.Html);
        }
    }
}
