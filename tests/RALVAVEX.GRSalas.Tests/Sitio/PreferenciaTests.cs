/*
 * Provides shared test data and checks the preferences page. DatosPrueba creates an active user
 * and a reservable room in a new building in country 34, each named with a GUID fragment so tests
 * do not collide. PreferenciaTests logs in as that user and fills Preferencia.aspx in order:
 * country, then building, then room, zone and language. It then reads PREFERENCIAS back by email
 * to see what was saved or deleted. The last test checks that Reserva.aspx starts from the saved
 * room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALVAVEX.GRSalas.BC;
using Xunit;

namespace RALVAVEX.GRSalas.Tests
{
    /// <summary>
    /// Datos propios de las pruebas de páginas: usuario que puede iniciar sesión y sala reservable (España) en un edificio nuevo.
    /// </summary>
    internal static class DatosPrueba
    {
        public static string NuevoUsuario()
        {
            // Ten hex characters of a GUID keep the email unique across tests and runs.
            string sufijo = Guid.NewGuid().ToString("N").Substring(0, 10);
            // ACTIVO is set because login rejects an email with no active user.
            var usuario = new USUARIO { NOMBRE = "Prueba", APELLIDO1 = sufijo, EMAIL = "prueba." + sufijo + "@grsalas.es", ACTIVO = true };
            usuario.Guardar();
            return usuario.EMAIL;
        }

        public static SALA NuevaSala()
        {
            string sufijo = Guid.NewGuid().ToString("N").Substring(0, 10);
            // Takes the first entry of TIME_ZONE.Lista(), so the list must not be empty.
            var edificio = new EDIFICIO { DESC_EDIFICIO = "Edificio " + sufijo, ID_PAIS = 34, ID_TIME_ZONE = TIME_ZONE.Lista()[0].ID_TIME_ZONE };
            edificio.Guardar();
            // The room points at the saved building object; RESERVABLE lets it be booked.
            var sala = new SALA { DESC_SALA = "Sala " + sufijo, EDIFICIO = edificio, TIPO_SALA = 'N', RESERVABLE = true };
            sala.Guardar();
            return sala;
        }
    }

    [Collection("Sitio")]
    public class PreferenciaTests
    {
        /// <summary>
        /// Elige país, edificio (cada uno con su postback), sala, zona horaria e idioma, y guarda con la barra.
        /// </summary>
        private static void GuardarPorPagina(Navegador n, SALA sala, int idTimeZone, int idIdioma)
        {
            n.Get("Preferencia.aspx");
            // Country and building are posted back one at a time, in that order; the save then
            // posts room, zone and language together.
            n.PostBack("cboPais", "", new Dictionary<string, string> { { "cboPais", "34" } });
            n.PostBack("cboEdificio", "", new Dictionary<string, string> { { "cboEdificio", sala.ID_EDIFICIO.ToString() } });
            n.PostBack("ToolbarEdicion$LinkGuardar", "", new Dictionary<string, string> {
                { "cboSala", sala.ID_SALA.ToString() }, { "cboZonaHoraria", idTimeZone.ToString() }, { "cboIdioma", idIdioma.ToString() } });
        }

        [Fact]
        public void SinPreferenciasProponeVaciasYGuardarLasDejaEnLaBaseDeDatos()
        {
            string email = DatosPrueba.NuevoUsuario();
            SALA sala = DatosPrueba.NuevaSala();
            Navegador n = Navegador.Conectado(email);
            n.Get("Preferencia.aspx");
            Assert.Contains("(" + email + ")", n.Html);
            // With no saved preferences, the country starts empty and no delete link is rendered.
            Assert.Equal("", n.CamposFormulario().First(c => c.Key.EndsWith("$cboPais")).Value);
            Assert.DoesNotContain("LinkEliminar", n.Html);

            // Takes the last time zone and language; the final assert compares these ids with the
            // stored ones.
            int idTimeZone = TIME_ZONE.Lista().Last().ID_TIME_ZONE, idIdioma = IDIOMA.Lista().Last().ID_IDIOMA;
            GuardarPorPagina(n, sala, idTimeZone, idIdioma);

            // A successful save redirects to Default.aspx.
            Assert.EndsWith("/Default.aspx", n.UrlActual.AbsolutePath);
            var pref = new PREFERENCIAS(email);
            // Comparing two arrays lets one assert cover building, room, zone and language.
            Assert.Equal(new[] { sala.ID_EDIFICIO, sala.ID_SALA, idTimeZone, idIdioma }, new[] { pref.ID_EDIFICIO, pref.ID_SALA, pref.ID_TIME_ZONE, pref.ID_IDIOMA });
        }

        [Fact]
        public void MuestraLasGuardadasYEliminarLasBorra()
        {
            string email = DatosPrueba.NuevoUsuario();
            SALA sala = DatosPrueba.NuevaSala();
            // The preferences hold only a building and a room and are written directly, before the
            // page loads.
            new PREFERENCIAS { EMAIL_USUARIO = email, ID_EDIFICIO = sala.ID_EDIFICIO, ID_SALA = sala.ID_SALA }.Guardar();
            Navegador n = Navegador.Conectado(email);
            n.Get("Preferencia.aspx");
            var campos = n.CamposFormulario();
            // The page shows country 34, the country of the building DatosPrueba created, although
            // the preferences store no country.
            Assert.Equal("34", campos.First(c => c.Key.EndsWith("$cboPais")).Value);
            Assert.Equal(sala.ID_EDIFICIO.ToString(), campos.First(c => c.Key.EndsWith("$cboEdificio")).Value);
            Assert.Equal(sala.ID_SALA.ToString(), campos.First(c => c.Key.EndsWith("$cboSala")).Value);

            n.PostBack("ToolbarEdicion$LinkEliminar");

            Assert.EndsWith("/Default.aspx", n.UrlActual.AbsolutePath);
            // After deletion, loading by email gives an object whose EMAIL_USUARIO is null,
            // meaning no row exists.
            Assert.Null(new PREFERENCIAS(email).EMAIL_USUARIO);
        }

        [Fact]
        public void SinEdificioNoGuardaYSalirVuelveAlInicio()
        {
            string email = DatosPrueba.NuevoUsuario();
            Navegador n = Navegador.Conectado(email);
            n.Get("Preferencia.aspx");
            // Saving with only a language chosen fails with the building-required message.
            n.PostBack("ToolbarEdicion$LinkGuardar", "", new Dictionary<string, string> { { "cboIdioma", IDIOMA.Lista()[0].ID_IDIOMA.ToString() } });
            Assert.Contains("El edificio es obligatorio", n.Html);

            // The page is reloaded before leaving; the exit link goes to Default.aspx and nothing
            // is stored.
            n.Get("Preferencia.aspx");
            n.PostBack("ToolbarEdicion$LinkSalir");
            Assert.EndsWith("/Default.aspx", n.UrlActual.AbsolutePath);
            Assert.Null(new PREFERENCIAS(email).EMAIL_USUARIO);
        }

        [Fact]
        public void UnaReservaNuevaEmpiezaEnLaSalaGuardada()
        {
            string email = DatosPrueba.NuevoUsuario();
            SALA sala = DatosPrueba.NuevaSala();
            Navegador n = Navegador.Conectado(email);
            GuardarPorPagina(n, sala, TIME_ZONE.Lista()[0].ID_TIME_ZONE, IDIOMA.Lista()[0].ID_IDIOMA);

            n.Get("Reserva.aspx");
            // A new reservation's room dropdown starts on the saved room.
            Assert.Equal(sala.ID_SALA.ToString(), n.CamposFormulario().First(c => c.Key.EndsWith("$cboSala")).Value);
        }
    }
}
