/*
 * Drives the building search and edit pages through a Navegador session and checks both the
 * rendered HTML and the EDIFICIO rows in the database. Each test creates its own buildings, named
 * with a prefix plus a fresh GUID, so a search by that prefix matches only rows the test itself
 * wrote. Nuevo saves buildings directly through the business layer. Buscar loads the search page
 * and posts the name filter, and Abrir selects result row 0 to reach the edit page. Tests then
 * post back links or grid events and reload the entity by id to confirm what the page stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALVAVEX.GRSalas.BC;
using Xunit;

namespace RALVAVEX.GRSalas.Tests
{
    /// <summary>
    /// Gestión de edificios: BuscarEdificio.aspx y Edificio.aspx.
    /// </summary>
    [Collection("Sitio")]
    public class EdificioTests
    {
        /// <summary>
        /// Returns the code of the entry at position i in TIME_ZONE.Listar(), so tests can name
        /// distinct zones by position; the list must have at least i+1 entries.
        /// </summary>
        private static int Zona(int i) { return TIME_ZONE.Listar()[i].Codigo; }

        private static EDIFICIO Nuevo(string nombre, int pais = 34, int zona = 0, bool baja = false)
        {
            // With the defaults the building is in country 34, in the first listed zone, and not
            // marked as BAJA.
            var e = new EDIFICIO { DESC_EDIFICIO = nombre, ID_PAIS = pais, ID_TIME_ZONE = Zona(zona), BAJA = baja };
            // Saved before returning, so the search pages find it and the caller can read
            // ID_EDIFICIO.
            e.Guardar();
            return e;
        }

        /// <summary>Busca en BuscarEdificio.aspx por nombre (y los campos indicados).</summary>
        private static Navegador Buscar(string nombre, Dictionary<string, string> campos = null, Navegador n = null)
        {
            // Reusing the caller's session keeps its cookies and page state across several
            // searches; without one, a new logged-in session is opened.
            n = n ?? Navegador.Conectado();
            // existeFiltro=false loads the page without a restored filter, so only the fields
            // posted next take effect.
            n.Get("BuscarEdificio.aspx?existeFiltro=false");
            // Copies the caller's fields into a new dictionary before setting txtNombre, so the
            // caller's dictionary is untouched and a txtNombre it holds is replaced by nombre.
            n.PostBack("LinkBuscar", "", new Dictionary<string, string>(campos ?? new Dictionary<string, string>()) { ["txtNombre"] = nombre });
            return n;
        }

        /// <summary>Abre en Edificio.aspx el único edificio encontrado con ese nombre.</summary>
        private static Navegador Abrir(string nombre)
        {
            Navegador n = Buscar(nombre);
            // Row 0 is the building just created, because a GUID-based name yields a single
            // result.
            n.Evento("filaSeleccionada", "0");
            Assert.EndsWith("/Edificio.aspx", n.UrlActual.AbsolutePath);
            return n;
        }

        [Fact]
        public void BuscaPorNombrePaisZonaHorariaYBaja()
        {
            string p = "EdB" + Guid.NewGuid().ToString("N");
            // The four buildings share the prefix: 351 in zone 0, 34 in zone 1, 34 marked as BAJA,
            // and 49 in zone 1, so each filter below selects a different subset.
            Nuevo(p + "pt", 351, 0); Nuevo(p + "es", 34, 1); Nuevo(p + "baja", 34, 0, true); Nuevo(p + "de", 49, 1);

            Navegador n = Buscar(p, new Dictionary<string, string> { ["cboPais"] = "351" });
            Assert.Contains(p + "pt", n.Html); Assert.Contains("[351]  Portugal", n.Html); Assert.DoesNotContain(p + "es", n.Html);
            // Only the zone is posted on the reused session, so the previous country filter no
            // longer applies; the zone-0 buildings drop out.
            Buscar(p, new Dictionary<string, string> { ["cboZonaHoraria"] = Zona(1).ToString() }, n);
            Assert.Contains(p + "es", n.Html); Assert.DoesNotContain(p + "pt", n.Html); Assert.DoesNotContain(p + "baja", n.Html);
            // Un país que el directorio no tiene se muestra solo con su código
            Assert.Contains(p + "de", n.Html); Assert.Contains("[49]  ", n.Html);
            // With chkBaja on, the results show the building marked BAJA and leave out the active
            // one in 34.
            Buscar(p, new Dictionary<string, string> { ["ctl00$Contenido$chkBaja"] = "on" }, n);
            Assert.Contains(p + "baja", n.Html); Assert.DoesNotContain(p + "es", n.Html);
        }

        [Fact]
        public void OrdenaAlPulsarLaCabecera()
        {
            string p = "EdO" + Guid.NewGuid().ToString("N");
            Nuevo(p + "b"); Nuevo(p + "a");
            Navegador n = Buscar(p);
            // The first click on the description header sorts ascending and the second sorts
            // descending; the asserts compare where the a and b names appear in the HTML, and the
            // header's class.
            n.PostBack("lnkDescripcion");
            Assert.True(n.Html.IndexOf(p + "a") < n.Html.IndexOf(p + "b"));
            Assert.Contains("class=\"asc\"", n.Html);
            n.PostBack("lnkDescripcion");
            Assert.True(n.Html.IndexOf(p + "b") < n.Html.IndexOf(p + "a"));
            Assert.Contains("class=\"desc\"", n.Html);
        }

        [Fact]
        public void PaginaDeDiezEnDiez()
        {
            string p = "EdP" + Guid.NewGuid().ToString("N");
            // Eleven rows suffixed 00 to 10: page 1 holds 00 to 09 and row 10 moves to page 2,
            // which checks a page size of ten.
            for (int i = 0; i < 11; i++) Nuevo(p + i.ToString("00"));
            Navegador n = Buscar(p);
            Assert.Contains(p + "09", n.Html); Assert.DoesNotContain(p + "10", n.Html);
            n.PostBack("grdBuscar", "Page$2");
            Assert.Contains(p + "10", n.Html); Assert.DoesNotContain(p + "09", n.Html);
        }

        [Fact]
        public void ExportaElResultadoAExcel()
        {
            string p = "EdX" + Guid.NewGuid().ToString("N");
            Nuevo(p);
            Navegador n = Buscar(p);
            // The Excel link only writes a reference to ExcelReport.aspx into the page; fetching
            // that page in the same session returns the export, which must contain the name.
            n.PostBack("LinkExcel");
            Assert.Contains("Includes/ExcelReport.aspx", n.Html);
            Assert.Contains(p, n.Get("Includes/ExcelReport.aspx"));
        }

        [Fact]
        public void CreaUnEdificio()
        {
            string nombre = "EdC" + Guid.NewGuid().ToString("N");
            Navegador n = Navegador.Conectado();
            n.Get("BuscarEdificio.aspx?existeFiltro=false");
            n.PostBack("LinkNuevo");
            // Composite controls post under their inner field names, such as $textBoxResultado and
            // $txtNumero.
            n.PostBack("LinkGuardar", "", new Dictionary<string, string> { ["txtNombre$textBoxResultado"] = nombre, ["txtDireccion$textBoxResultado"] = "Calle Mayor 1",
                ["cboPais"] = "351", ["cboZonaHoraria"] = Zona(1).ToString(), ["txtRepeticionDias$txtNumero"] = "30" });
            Assert.EndsWith("/BuscarEdificio.aspx", n.UrlActual.AbsolutePath);
            // Single fails if the page saved no row, or more than one row, with this name in
            // country 351.
            EDIFICIO e = EDIFICIO.ListarEdificios(nombre, false, 351).Single();
            Assert.Equal(Zona(1), e.ID_TIME_ZONE); Assert.Equal(30, e.REPETICION_DIAS); Assert.Equal("Calle Mayor 1", e.DIRECCION);
        }

        [Fact]
        public void ModificaUnEdificio()
        {
            string nombre = "EdM" + Guid.NewGuid().ToString("N");
            int id = Nuevo(nombre).ID_EDIFICIO;
            Navegador n = Abrir(nombre);
            Assert.Contains(nombre, n.Html);
            // The entity is reloaded by the id captured earlier, because the name changes here.
            n.PostBack("LinkGuardar", "", new Dictionary<string, string> { ["txtNombre$textBoxResultado"] = nombre + "x", ["cboPais"] = "33", ["cboZonaHoraria"] = Zona(2).ToString() });
            EDIFICIO e = new EDIFICIO(id);
            Assert.Equal(nombre + "x", e.DESC_EDIFICIO); Assert.Equal(33, e.ID_PAIS); Assert.Equal(Zona(2), e.ID_TIME_ZONE);
        }

        [Fact]
        public void VuelveALaBusquedaConElFiltro()
        {
            string nombre = "EdV" + Guid.NewGuid().ToString("N");
            Nuevo(nombre);
            Navegador n = Abrir(nombre);
            // Leaving the edit page returns to the search page with the earlier filter restored,
            // so txtNombre still holds the searched name.
            n.PostBack("LinkSalir");
            Assert.EndsWith("/BuscarEdificio.aspx", n.UrlActual.AbsolutePath);
            Assert.Equal(nombre, n.CamposFormulario().First(c => c.Key.EndsWith("$txtNombre")).Value);
            Assert.Contains("[34]  España", n.Html);
        }

        [Fact]
        public void EliminaUnEdificioSinSalas()
        {
            string nombre = "EdE" + Guid.NewGuid().ToString("N");
            int id = Nuevo(nombre).ID_EDIFICIO;
            // With no rooms, delete removes the row, and reloading by id gives a null description.
            Abrir(nombre).PostBack("LinkEliminar");
            Assert.Null(new EDIFICIO(id).DESC_EDIFICIO);
        }

        [Fact]
        public void ConSalasPideConfirmacionYLoDaDeBaja()
        {
            string nombre = "EdS" + Guid.NewGuid().ToString("N");
            int id = Nuevo(nombre).ID_EDIFICIO;
            // Adding a room to the building turns deletion into a confirmation followed by setting
            // BAJA.
            new SALA { DESC_SALA = "Sala " + nombre, ID_EDIFICIO = id, TIPO_SALA = 'N' }.Guardar();
            Navegador n = Abrir(nombre);
            n.PostBack("LinkEliminar");
            // The first delete only emits the setMensajeEliminar script and leaves BAJA false; the
            // EliminarRegistro event stands for the user accepting it.
            Assert.Contains("setMensajeEliminar", n.Html);
            Assert.False(new EDIFICIO(id).BAJA);
            n.Evento("EliminarRegistro");
            EDIFICIO e = new EDIFICIO(id);
            // The row survives with its name; only the BAJA flag changes.
            Assert.Equal(nombre, e.DESC_EDIFICIO); Assert.True(e.BAJA);
        }
    }
}
