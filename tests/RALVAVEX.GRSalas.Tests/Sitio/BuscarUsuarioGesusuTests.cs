/*
 * Drives the people-search popup through the Navegador test browser and reads the results out of
 * the returned HTML. Searches are ASP.NET postbacks carrying form fields, and result rows are read
 * back through Valores. The last test feeds the popup's selection script into the booking page's
 * own event, as the browser would.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using RALVAVEX.GRSalas.BC;
using Xunit;

namespace RALVAVEX.GRSalas.Tests
{
    /// <summary>
    /// Buscador de personas del directorio corporativo (BuscarUsuarioGesusu.aspx), ventana emergente de Reserva.aspx.
    /// </summary>
    [Collection("Sitio")]
    public class BuscarUsuarioGesusuTests
    {
        /// <summary>
        /// Valor de los campos de la página cuyo nombre acaba en "$campo" (filas de una rejilla), en orden.
        /// </summary>
        internal static string[] Valores(string html, string campo)
        {
            // Matches each input whose name ends in "$" plus the field, as grid rows render nested
            // names. The value is HTML-decoded, and an input without a value gives an empty string
            // rather than being skipped.
            return Regex.Matches(html, "<input[^>]*name=\"[^\"]*\\$" + campo + "\"[^>]*>").Cast<Match>()
                .Select(m => WebUtility.HtmlDecode(Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value)).ToArray();
        }

        [Fact]
        public void BuscarDevuelveSoloLasPersonasDelDirectorioQueCoinciden()
        {
            Navegador n = Navegador.Conectado();
            // With no filter the page lists a fixed set of people; the emails are sorted below
            // because only the set is checked, not its order.
            n.Get("BuscarUsuarioGesusu.aspx");
            // Sin filtro: las personas de la empresa del usuario (34) en el directorio.
            Assert.Equal(new[] { "ana.garcia@grsalas.es", "luis.martinez@grsalas.es", "marta.sanchez@grsalas.es" }, Valores(n.Html, "txtEmail").OrderBy(c => c));

            // The filter is sent in txtApellido1, and only one of the listed people matches the
            // fragment.
            n.PostBack("LinkBuscar", "", new Dictionary<string, string> { { "txtApellido1", "mart" } });
            Assert.Equal(new[] { "luis.martinez@grsalas.es" }, Valores(n.Html, "txtEmail"));
        }

        [Fact]
        public void UnaPersonaSinPuestosEnElDirectorioNoTieneAQuienElegir()
        {
            const string pablo = "pablo.ortega@grsalas.es";
            // Creates the user only when missing, so repeated runs reuse the same row.
            if (USUARIO.BuscarPorEmail(pablo) == null)
                new USUARIO { NOMBRE = "Pablo", APELLIDO1 = "Ortega", APELLIDO2 = "Ramos", EMAIL = pablo, ACTIVO = true }.Guardar();
            Navegador n = Navegador.Conectado(pablo);
            n.Get("BuscarUsuarioGesusu.aspx");
            // The page does not send such a user elsewhere; it stays put and lists nobody.
            Assert.EndsWith("/BuscarUsuarioGesusu.aspx", n.UrlActual.AbsolutePath);
            Assert.Empty(Valores(n.Html, "txtEmail"));
        }

        [Fact]
        public void ElegirUnaPersonaLaDevuelveComoSolicitanteDeLaReserva()
        {
            Navegador n = Navegador.Conectado();
            n.Get("Reserva.aspx");

            Navegador emergente = n.Emergente("BuscarUsuarioGesusu.aspx");
            emergente.PostBack("LinkBuscar", "", new Dictionary<string, string> { { "txtNombre", "marta" } });
            // Choosing row 0 returns a script that passes name and email to the parent's
            // ActualizaUsuario and closes the modal; the regex captures both arguments.
            emergente.Evento("filaSeleccionada", "0");
            Match llamada = Regex.Match(emergente.Html, @"window\.parent\.ActualizaUsuario\('([^']*)','([^']*)'\);\s*window\.parent\.\$\.modal\.close\(\);");
            Assert.Equal("Marta Sánchez Gil", llamada.Groups[1].Value);
            Assert.Equal("marta.sanchez@grsalas.es", llamada.Groups[2].Value);

            // ActualizaUsuario(nombre, email) de Reserva.aspx envía "nombre,email" a su evento ActualizarSolicitante.
            n.Evento("ActualizarSolicitante", llamada.Groups[1].Value + "," + llamada.Groups[2].Value);
            // The requester box of the booking form then holds the chosen email.
            Assert.Equal("marta.sanchez@grsalas.es", n.CamposFormulario().Single(c => c.Key.EndsWith("txtSolicitante$textBoxResultado")).Value);
        }
    }
}
