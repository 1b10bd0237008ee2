/*
 * Tests the user search and user detail pages by driving a simulated browser session (Navegador)
 * against the site. Each test makes its own users with Nuevo, using a GUID-based name prefix so
 * that other users never appear in its results. Tests then search with Buscar, which loads the
 * search page and posts the search button with the given fields, and open a user with Abrir.
 * Checks read the rendered HTML or the current URL, or reload the user record directly. The
 * "Sitio" collection keeps xUnit from running these tests in parallel with the others in that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALVAVEX.GRSalas.BC;
using Xunit;

namespace RALVAVEX.GRSalas.Tests
{
    /// <summary>
    /// Gestión de usuarios: BuscarUsuario.aspx y Usuario.aspx.
    /// </summary>
    [Collection("Sitio")]
    public class UsuarioTests
    {
        private static USUARIO Nuevo(string nombre, bool activo = true, string apellido = "Pérez")
        {
            var u = new USUARIO { NOMBRE = nombre, APELLIDO1 = apellido, EMAIL = nombre + "@grsalas.es", ACTIVO = activo };
            u.Guardar();
            return u;
        }

        /// <summary>Busca en BuscarUsuario.aspx con los campos indicados.</summary>
        private static Navegador Buscar(Dictionary<string, string> campos, Navegador n = null, string url = "BuscarUsuario.aspx?existeFiltro=false")
        {
            // With no browser passed in, a new logged-in session is opened. Passing one in lets a
            // test run several searches in the same session.
            n = n ?? Navegador.Conectado();
            n.Get(url);
            // The postback goes to the page just loaded by the Get, so the URL picks which search
            // mode that page is in.
            n.PostBack("LinkBuscar", "", campos);
            return n;
        }

        private static Navegador Abrir(string nombre)
        {
            Navegador n = Buscar(new Dictionary<string, string> { ["txtNombre"] = nombre });
            // Selects the first row of the results. With a unique name, that row is the wanted
            // user.
            n.Evento("filaSeleccionada", "0");
            Assert.EndsWith("/Usuario.aspx", n.UrlActual.AbsolutePath);
            return n;
        }

        [Fact]
        public void BuscaPorNombreApellidosEmailYActivo()
        {
            // The GUID suffix makes the prefix unique, so only this test's three users can match.
            string p = "UsB" + Guid.NewGuid().ToString("N");
            Nuevo(p + "a", true, "Ruiz"); Nuevo(p + "b", true, "Gil"); Nuevo(p + "c", false, "Ruiz");
            Navegador n = Buscar(new Dictionary<string, string> { ["txtNombre"] = p, ["txtApellidos"] = "Ruiz" });
            // Users a and c both match the name and the "Ruiz" surname, but only a is listed
            // because c is inactive.
            Assert.Contains(p + "a@", n.Html); Assert.DoesNotContain(p + "b@", n.Html); Assert.DoesNotContain(p + "c@", n.Html);
            Buscar(new Dictionary<string, string> { ["txtEmail"] = p + "b@", ["chkActivo"] = "on" }, n);
            Assert.Contains(p + "b@", n.Html); Assert.DoesNotContain(p + "a@", n.Html);
            // Sending chkActivo as null clears the box. Then only inactive users are listed, so c
            // appears and a does not.
            Buscar(new Dictionary<string, string> { ["txtNombre"] = p, ["chkActivo"] = null }, n);
            Assert.Contains(p + "c@", n.Html); Assert.DoesNotContain(p + "a@", n.Html);
        }

        [Fact]
        public void OrdenaAlPulsarLaCabecera()
        {
            string p = "UsO" + Guid.NewGuid().ToString("N");
            Nuevo(p + "b"); Nuevo(p + "a");
            Navegador n = Buscar(new Dictionary<string, string> { ["txtNombre"] = p });
            // The first click on the e-mail header sorts ascending. The second click sorts
            // descending and marks the header with the "desc" class.
            n.PostBack("lnkEmail");
            Assert.True(n.Html.IndexOf(p + "a@") < n.Html.IndexOf(p + "b@"));
            n.PostBack("lnkEmail");
            Assert.True(n.Html.IndexOf(p + "b@") < n.Html.IndexOf(p + "a@"));
            Assert.Contains("class=\"desc\"", n.Html);
        }

        [Fact]
        public void PaginaDeDiezEnDiez()
        {
            string p = "UsP" + Guid.NewGuid().ToString("N");
            // Eleven users, suffixed 00 to 10. The first page of ten ends at 09, so 10 appears
            // only on page 2.
            for (int i = 0; i < 11; i++) Nuevo(p + i.ToString("00"));
            Navegador n = Buscar(new Dictionary<string, string> { ["txtNombre"] = p });
            Assert.DoesNotContain(p + "10@", n.Html);
            n.PostBack("grdBuscar", "Page$2");
            Assert.Contains(p + "10@", n.Html); Assert.DoesNotContain(p + "09@", n.Html);
        }

        [Fact]
        public void ExportaElResultadoAExcel()
        {
            string p = "UsX" + Guid.NewGuid().ToString("N");
            Nuevo(p);
            Navegador n = Buscar(new Dictionary<string, string> { ["txtNombre"] = p });
            n.PostBack("LinkExcel");
            // After the export postback, the spreadsheet content is fetched from a separate page.
            Assert.Contains(p + "@grsalas.es", n.Get("Includes/ExcelReport.aspx"));
        }

        [Fact]
        public void ElUsuarioCreadoPuedeEntrar()
        {
            string nombre = "UsC" + Guid.NewGuid().ToString("N");
            Navegador n = Navegador.Conectado();
            n.Get("BuscarUsuario.aspx?existeFiltro=false");
            n.PostBack("LinkNuevo");
            n.PostBack("LinkGuardar", "", new Dictionary<string, string> { ["txtNombre$textBoxResultado"] = nombre, ["txtApellido1$textBoxResultado"] = "Soto",
                ["txtEmail$textBoxResultado"] = nombre + "@grsalas.es", ["txtObservaciones$textBoxResultado"] = "alta" });
            Assert.EndsWith("/BuscarUsuario.aspx", n.UrlActual.AbsolutePath);
            Assert.Equal("Soto", USUARIO.BuscarPorEmail(nombre + "@grsalas.es").APELLIDO1);
            // Logging in as the new user, by its e-mail, is the final check.
            Navegador.Conectado(nombre + "@grsalas.es");
        }

        [Fact]
        public void ElUsuarioDesactivadoNoPuedeEntrar()
        {
            string nombre = "UsM" + Guid.NewGuid().ToString("N");
            int id = Nuevo(nombre).ID_USUARIO;
            Navegador n = Abrir(nombre);
            // Only the second surname and the cleared Active box are posted. The other fields keep
            // the values already loaded on the page.
            n.PostBack("LinkGuardar", "", new Dictionary<string, string> { ["txtApellido2$textBoxResultado"] = "Vidal", ["chkActivo"] = null });
            USUARIO u = new USUARIO(id);
            Assert.Equal("Vidal", u.APELLIDO2); Assert.False(u.ACTIVO);
            var login = new Navegador();
            login.Get("Login.aspx");
            login.Post(new Dictionary<string, string> { { "txtEmail", nombre + "@grsalas.es" }, { "btnEntrar", "Entrar" } });
            // A refused login stays on Login.aspx.
            Assert.EndsWith("/Login.aspx", login.UrlActual.AbsolutePath);
        }

        [Fact]
        public void EliminaUnUsuario()
        {
            string nombre = "UsE" + Guid.NewGuid().ToString("N");
            int id = Nuevo(nombre).ID_USUARIO;
            Abrir(nombre).PostBack("LinkEliminar");
            // Reloading a deleted ID gives a user with no e-mail, which the test takes as deleted.
            Assert.Null(new USUARIO(id).EMAIL);
        }

        [Fact]
        public void VuelveALaBusquedaConElFiltroSuPaginaYSuOrden()
        {
            string nombre = "UsV" + Guid.NewGuid().ToString("N");
            for (int i = 0; i < 11; i++) Nuevo(nombre + i.ToString("00"));
            Navegador n = Buscar(new Dictionary<string, string> { ["txtNombre"] = nombre });
            n.PostBack("lnkEmail");
            n.PostBack("lnkEmail");
            // The order is descending, so page 1 holds 10 down to 01 and page 2 holds only 00.
            // That is the row opened next.
            n.PostBack("grdBuscar", "Page$2");
            n.Evento("filaSeleccionada", "0");
            Assert.EndsWith("/Usuario.aspx", n.UrlActual.AbsolutePath);
            n.PostBack("LinkSalir");
            Assert.EndsWith("/BuscarUsuario.aspx", n.UrlActual.AbsolutePath);
            // After leaving the detail page, the search field must still hold the filter.
            Assert.Equal(nombre, n.CamposFormulario().First(c => c.Key.EndsWith("$txtNombre")).Value);
            // La segunda página de la ordenación descendente por e-mail
            Assert.Contains(nombre + "00@", n.Html); Assert.DoesNotContain(nombre + "01@", n.Html);
            Assert.Contains("class=\"desc\"", n.Html);
        }

        [Fact]
        public void EnModoListaDevuelveElUsuarioElegido()
        {
            string nombre = "UsL" + Guid.NewGuid().ToString("N");
            int id = Nuevo(nombre).ID_USUARIO;
            Navegador n = Buscar(new Dictionary<string, string> { ["txtNombre"] = nombre }, null, "BuscarUsuario.aspx?TipoBusqueda=lista&Fnc_Actualiza_Busqueda=ActualizaUsuario");
            n.Evento("filaSeleccionada", "0");
            // In list mode, picking a row does not open the detail page. It renders a script that
            // passes the chosen user's ID to the parent window.
            Assert.Contains("window.parent.ActualizaBusquedaAbogado(" + id + ",'ActualizaAbogado');", n.Html);
        }
    }
}
