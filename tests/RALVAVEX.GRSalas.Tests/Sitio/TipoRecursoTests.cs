/*
 * Drives the resource type search and edit pages through Navegador and reads TIPO_RECURSO rows
 * back to check the saved state. It also holds the static helpers shared with SalaTests: creating
 * a type, reading grid codes, resolving a control's full name and reading a form field. Each
 * test's marca prefixes the descriptions it creates, and Buscar always filters by it, so other
 * tests' rows stay out of the results. Abrir chains creation, search and row selection to land on
 * TipoRecurso.aspx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RALVAVEX.GRSalas.BC;
using Xunit;

namespace RALVAVEX.GRSalas.Tests
{
    /// <summary>
    /// Administración de tipos de recurso: BuscarTipoRecurso.aspx y TipoRecurso.aspx.
    /// </summary>
    [Collection("Sitio")]
    public class TipoRecursoTests
    {
        /// <summary>
        /// A new prefix per test instance, e.g. "Recurso1a2b3c4d".
        /// </summary>
        private readonly string marca = "Recurso" + Guid.NewGuid().ToString("N").Substring(0, 8);

        #region "Ayudas"

        /// <summary>
        /// Crea un tipo de recurso con la descripción indicada.
        /// </summary>
        internal static int NuevoTipoRecurso(string descripcion, bool baja = false)
        {
            // baja lets a test create types that only appear when the search's baja box is
            // checked.
            var tipo = new TIPO_RECURSO { DESC_TIPO_RECURSO = descripcion, BAJA = baja };
            tipo.Guardar();
            return tipo.ID_TIPO_RECURSO;
        }

        /// <summary>
        /// Códigos de las filas de la rejilla de una página de búsqueda.
        /// </summary>
        internal static List<int> Codigos(Navegador n)
        {
            // Takes each input whose attributes contain txtCodigo" and parses its numeric value,
            // in page order, i.e. grid row order. If a matching input has no digit value,
            // int.Parse throws.
            return Regex.Matches(n.Html, "<input[^>]*txtCodigo\"[^>]*>").Cast<Match>()
                        .Select(m => int.Parse(Regex.Match(m.Value, "value=\"(\\d+)\"").Groups[1].Value)).ToList();
        }

        /// <summary>
        /// Nombre completo del control de la página actual (para casillas sin marcar, que el formulario no envía).
        /// </summary>
        internal static string Nombre(Navegador n, string id)
        {
            // Finds a name ending in "$" plus the id. If nothing matches, the failed group gives
            // "".
            return Regex.Match(n.Html, "name=\"([^\"]*\\$" + Regex.Escape(id) + ")\"").Groups[1].Value;
        }

        internal static string Campo(Navegador n, string finNombre)
        {
            // Requires a "$" before finNombre. If no field matches, FirstOrDefault yields a
            // default pair, so the result is null.
            return n.CamposFormulario().FirstOrDefault(c => c.Key.EndsWith("$" + finNombre)).Value;
        }

        private Navegador Buscar(bool baja = false, string url = "BuscarTipoRecurso.aspx?existeFiltro=false")
        {
            Navegador n = Navegador.Conectado();
            n.Get(url);
            // A null value for chkBaja drops the field (unchecked), while "on" checks it. The
            // search is always limited to marca.
            n.PostBack("LinkBuscar", "", new Dictionary<string, string> { { "txtDescripcion$textBoxResultado", marca }, { Nombre(n, "chkBaja"), baja ? "on" : null } });
            return n;
        }

        private Navegador Abrir(string sufijo)
        {
            int id = NuevoTipoRecurso(marca + sufijo);
            Navegador n = Buscar();
            // Posts the row index of the new type's code in the grid's first page.
            n.Evento("filaSeleccionada", Codigos(n).IndexOf(id).ToString());
            Assert.EndsWith("/TipoRecurso.aspx", n.UrlActual.AbsolutePath);
            return n;
        }

        private int Id(string descripcion)
        {
            // Looks the type up through TIPO_RECURSO.Listar with the "es-ES" language id. Single
            // fails unless exactly one type matches.
            return TIPO_RECURSO.Listar(descripcion, false, new IDIOMA("es-ES").ID_IDIOMA, "Codigo").Single().Codigo;
        }

        #endregion

        [Fact]
        public void BuscaPorDescripcionYBaja()
        {
            int alta = NuevoTipoRecurso(marca + "A"), baja = NuevoTipoRecurso(marca + "B", true);
            // The default search hides baja types, and the checked search shows only them.
            Assert.Equal(new[] { alta }, Codigos(Buscar()));
            Assert.Equal(new[] { baja }, Codigos(Buscar(true)));
        }

        [Fact]
        public void OrdenaPorDescripcion()
        {
            int a = NuevoTipoRecurso(marca + "A"), b = NuevoTipoRecurso(marca + "B");
            Navegador n = Buscar();
            // The first click sorts ascending (A, B). The second reverses and marks the header
            // with class "desc".
            n.PostBack("lnkDescripcion");
            Assert.Equal(new[] { a, b }, Codigos(n));
            n.PostBack("lnkDescripcion");
            Assert.Equal(new[] { b, a }, Codigos(n));
            Assert.Contains("class=\"desc\"", n.Html);
        }

        [Fact]
        public void PaginaElResultado()
        {
            // Twelve types named 00 to 11: ten on the first page, two after "Page$2".
            var ids = Enumerable.Range(0, 12).Select(i => NuevoTipoRecurso(marca + i.ToString("00"))).ToList();
            Navegador n = Buscar();
            Assert.Equal(ids.Take(10), Codigos(n));
            n.PostBack("grdBuscar", "Page$2");
            Assert.Equal(ids.Skip(10), Codigos(n));
        }

        [Fact]
        public void ExportaElResultadoAExcel()
        {
            NuevoTipoRecurso(marca + "X");
            Navegador n = Buscar();
            n.PostBack("LinkExcel");
            Assert.Contains("Includes/ExcelReport.aspx", n.Html);
            n.Get("Includes/ExcelReport.aspx");
            Assert.Contains(marca + "X", n.Html);
        }

        [Fact]
        public void CreaUnTipoConUnaDescripcionPorIdioma()
        {
            Navegador n = Navegador.Conectado();
            n.Get("BuscarTipoRecurso.aspx?existeFiltro=false");
            n.PostBack("LinkNuevo");
            // The new form has one description field per language, two here, and the first one
            // becomes DESC_TIPO_RECURSO.
            Assert.Contains("Inglés", n.Html);
            List<string> descripciones = n.CamposFormulario().Keys.Where(k => k.EndsWith("$txtDescripcion")).ToList();
            Assert.Equal(2, descripciones.Count);
            n.PostBack("LinkGuardar", "", new Dictionary<string, string> { { descripciones[0], marca + " es" }, { descripciones[1], marca + " en" } });
            Assert.EndsWith("/BuscarTipoRecurso.aspx", n.UrlActual.AbsolutePath);
            var leido = new TIPO_RECURSO(Id(marca));
            Assert.Equal(marca + " es", leido.DESC_TIPO_RECURSO);
            // The per-language descriptions are read back in the same order as the form fields.
            Assert.Equal(new[] { marca + " es", marca + " en" }, leido.TIPO_RECURSO_IDIOMA.Select(d => d.DESC_TIPO_RECURSO));
        }

        [Fact]
        public void EditaLaDescripcion()
        {
            Navegador n = Abrir("E");
            n.PostBack("LinkGuardar", "", new Dictionary<string, string> { { n.CamposFormulario().Keys.First(k => k.EndsWith("$txtDescripcion")), marca + "Editado" } });
            Assert.Equal(marca + "Editado", new TIPO_RECURSO(Id(marca + "Editado")).DESC_TIPO_RECURSO);
        }

        [Fact]
        public void EliminaElTipoSinUso()
        {
            Navegador n = Abrir("L");
            // The code is read from the opened form before the type is deleted.
            int id = int.Parse(Campo(n, "txtCodigo$textBoxResultado"));
            n.PostBack("LinkEliminar");
            Assert.EndsWith("/BuscarTipoRecurso.aspx", n.UrlActual.AbsolutePath);
            Assert.Null(new TIPO_RECURSO(id).DESC_TIPO_RECURSO);
        }

        [Fact]
        public void DaDeBajaElTipoEnUsoTrasConfirmarlo()
        {
            Navegador n = Abrir("U");
            int id = int.Parse(Campo(n, "txtCodigo$textBoxResultado"));
            // A room that uses the type makes it in use, so LinkEliminar must ask for confirmation
            // instead of deleting.
            SalaTests.NuevaSala(SalaTests.Edificio("Edificio " + marca), marca + "Sala", recurso: id);
            n.PostBack("LinkEliminar");
            Assert.Contains("ConfirmarBaja();", n.Html);
            Assert.False(new TIPO_RECURSO(id).BAJA);
            // darBaja is the confirmation event. It sets BAJA and returns to the search.
            n.Evento("darBaja");
            Assert.EndsWith("/BuscarTipoRecurso.aspx", n.UrlActual.AbsolutePath);
            Assert.True(new TIPO_RECURSO(id).BAJA);
        }

        [Fact]
        public void VuelveALaBusquedaConElFiltroSuPaginaYSuOrden()
        {
            // Eleven baja types, F00 to F10. Sorting descending leaves only F00 (ids[0]) on page
            // two.
            var ids = Enumerable.Range(0, 11).Select(i => NuevoTipoRecurso(marca + "F" + i.ToString("00"), true)).ToList();
            Navegador n = Buscar(true);
            n.PostBack("lnkDescripcion");
            n.PostBack("lnkDescripcion");
            n.PostBack("grdBuscar", "Page$2");
            n.Evento("filaSeleccionada", "0");
            // LinkSalir must restore the description, the baja box, the descending sort and page
            // two.
            n.PostBack("LinkSalir");
            Assert.EndsWith("/BuscarTipoRecurso.aspx", n.UrlActual.AbsolutePath);
            Assert.Equal(marca, Campo(n, "txtDescripcion$textBoxResultado"));
            Assert.Equal("on", Campo(n, "chkBaja"));
            // La segunda página de la ordenación descendente
            Assert.Equal(new[] { ids[0] }, Codigos(n));
            Assert.Contains("class=\"desc\"", n.Html);
        }

        [Fact]
        public void EnModoListaDevuelveElCodigoALaVentanaPadre()
        {
            int id = NuevoTipoRecurso(marca + "L");
            // In list mode, selecting row 0 returns the code to the parent through the function
            // named in the query string.
            Navegador n = Buscar(url: "BuscarTipoRecurso.aspx?TipoBusqueda=lista&Fnc_Actualiza_Busqueda=Actualiza");
            n.Evento("filaSeleccionada", "0");
            Assert.Contains("window.parent.Actualiza(" + id + ",'Actualiza');", n.Html);
        }
    }
}
