/*
 * Drives the room administration pages through a scripted HTTP session (Navegador) and checks each
 * outcome twice: in the returned HTML, and by reading SALA rows back through the business classes.
 * Each test creates its buildings and rooms directly, opens a logged-in search page with Busqueda,
 * and opens a room by posting the row index of its code with AbrirSala. The field marca prefixes
 * every name the test creates, and every search sends it as the room-name text. Results therefore
 * hold only that test's rows, even though the database is shared by the "Sitio" collection. Grid
 * codes and field values are read through static helpers of TipoRecursoTests.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;
using RALVAVEX.GRSalas.BC;
using Xunit;

namespace RALVAVEX.GRSalas.Tests
{
    /// <summary>
    /// Administración de salas: BuscarSala.aspx, Sala.aspx y la subida de su foto (SubirFoto.aspx).
    /// </summary>
    [Collection("Sitio")]
    public class SalaTests
    {
        /// <summary>
        /// Eight hex characters of a new GUID, e.g. "Sala3f9a0c1b". xUnit builds a new instance for
        /// each Fact, so each test gets its own prefix.
        /// </summary>
        private readonly string marca = "Sala" + Guid.NewGuid().ToString("N").Substring(0, 8);

        #region "Ayudas"

        /// <summary>
        /// Crea un edificio en España.
        /// </summary>
        internal static EDIFICIO Edificio(string nombre)
        {
            var edificio = new EDIFICIO { DESC_EDIFICIO = nombre, ID_PAIS = 34, ID_TIME_ZONE = 2 };
            // Saving here lets callers use e.ID_EDIFICIO right away in filters and in posted
            // forms.
            edificio.Guardar();
            return edificio;
        }

        /// <summary>
        /// Crea una sala reservable en el edificio, con el tipo de recurso indicado (si no es 0).
        /// </summary>
        internal static int NuevaSala(EDIFICIO edificio, string nombre, char tipo = 'N', int capacidad = 10, int recurso = 0, Action<SALA> ajuste = null)
        {
            var sala = new SALA { DESC_SALA = nombre, TIPO_SALA = tipo, CAPACIDAD = capacidad, RESERVABLE = true, EDIFICIO = edificio };
            // A recurso of 0 means no link. Any other value adds exactly one SALA_TIPO_RECURSO row
            // with a fixed responsible email.
            if (recurso != 0)
                sala.SALA_TIPO_RECURSO.Add(new SALA_TIPO_RECURSO { ID_TIPO_RECURSO = recurso, EMAIL_RESPONSABLE = "luis.martinez@grsalas.es" });
            // ajuste runs after the defaults and before Guardar, so it can override them or set
            // flags such as BAJA, VIDEOCONFERENCIA or EMAIL_RESPONSABLE.
            ajuste?.Invoke(sala);
            sala.Guardar();
            return sala.ID_SALA;
        }

        /// <summary>
        /// Prefixing with marca keeps building names distinct between tests.
        /// </summary>
        private EDIFICIO Edificio()
        {
            return Edificio("Edificio " + marca);
        }

        /// <summary>
        /// Filtro de la búsqueda: el nombre de las salas de la prueba y los cambios indicados (el resto, sin filtrar).
        /// El país se deja como esté: en el navegador país y edificio cambian de uno en uno (AutoPostBack).
        /// </summary>
        private Dictionary<string, string> Filtro(params string[] cambios)
        {
            // Every filter field is listed with an empty value, so a value left on the page by an
            // earlier search is overwritten. chkBaja starts as null, which Post turns into an
            // unchecked box by dropping the field.
            var campos = new Dictionary<string, string>
            {
                { "txtSala$textBoxResultado", marca }, { "cboEdificio", "" }, { "cboTipoSala", "" },
                { "cboTipoRecurso", "" }, { "cboVideoAudio", "" }, { "chkBaja", null }
            };
            // cambios are read as name/value pairs, e.g. Filtro("cboTipoSala", "F") sets
            // campos["cboTipoSala"] = "F". An odd count throws on cambios[i + 1].
            for (int i = 0; i < cambios.Length; i += 2)
                campos[cambios[i]] = cambios[i + 1];
            return campos;
        }

        private static List<int> Buscar(Navegador n, Dictionary<string, string> filtro)
        {
            // The short chkBaja key is replaced by the control's full name taken from the current
            // HTML, keeping its value: null unchecked, "on" checked. If no such name is found,
            // Nombre returns "".
            filtro[TipoRecursoTests.Nombre(n, "chkBaja")] = filtro["chkBaja"];
            filtro.Remove("chkBaja");
            n.PostBack("LinkBuscar", "", filtro);
            // Asserting an empty error label makes a server-side error fail here, instead of
            // showing up later as a wrong list of codes. The capture stops at the first '<' or
            // after 600 characters.
            Assert.Equal("", Regex.Match(n.Html, "lblDescError\">([^<]{0,600})").Groups[1].Value);
            return TipoRecursoTests.Codigos(n);
        }

        private Navegador Busqueda(string url = "BuscarSala.aspx?existeFiltro=false")
        {
            Navegador n = Navegador.Conectado();
            n.Get(url);
            // One search with the default filter, so the grid holds only this test's rooms before
            // the caller acts.
            Buscar(n, Filtro());
            return n;
        }

        private Navegador AbrirSala(int id)
        {
            Navegador n = Busqueda();
            // filaSeleccionada takes the row index on the current grid page, not the code. If the
            // room is not on that page, IndexOf gives -1 and "-1" is posted.
            n.Evento("filaSeleccionada", TipoRecursoTests.Codigos(n).IndexOf(id).ToString());
            Assert.EndsWith("/Sala.aspx", n.UrlActual.AbsolutePath);
            return n;
        }

        /// <summary>
        /// Sube la foto como lo hace la ventana emergente SubirFoto.aspx, en la sesión del navegador.
        /// </summary>
        private static void SubirFoto(Navegador n, byte[] imagen)
        {
            // The popup shares this browser's HttpClient and cookies, so the uploaded file lands
            // in the same server session as the room page.
            Navegador emergente = n.Emergente("SubirFoto.aspx");
            emergente.Subir("fupFoto", "foto.png", imagen, new Dictionary<string, string> { { "btnSubir", "Subir" } });
            // The upload response asks the parent window to raise ActualizarFoto. The caller
            // raises that event itself with Evento.
            Assert.Contains("window.parent.EjecutarEvento('ActualizarFoto'", emergente.Html);
        }

        /// <summary>
        /// Pulsa el botón de imagen (ImageButton) indicado.
        /// </summary>
        private static void Imagen(Navegador n, string id)
        {
            string nombre = TipoRecursoTests.Nombre(n, id);
            // An ImageButton is submitted as its name.x and name.y click coordinates. The values
            // 1,1 are only a click position.
            n.Post(new Dictionary<string, string> { { nombre + ".x", "1" }, { nombre + ".y", "1" } });
        }

        private static void Reservar(int idSala)
        {
            // Inserts a RESERVA row for today, 10:00 to 11:00, on the "conex" connection, so the
            // room counts as having reservations.
            using (var c = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["conex"].ConnectionString))
            {
                c.Open();
                new NpgsqlCommand("INSERT INTO RESERVA (ID_SALA, FECHA_INI, FECHA_FIN, HORA_INI, HORA_FIN, DESCRIPCION) "
                                + "VALUES (" + idSala + ", current_date, current_date, '10:00', '11:00', 'Prueba')", c).ExecuteNonQuery();
            }
        }

        #endregion

        /// <summary>
        /// Five rooms, each differing in one filter dimension: video flag, type 'F' with a resource
        /// and audiovisual flag, baja, another building, and a building with another ID_PAIS.
        /// </summary>
        [Fact]
        public void BuscaSalasPorCadaFiltro()
        {
            EDIFICIO e = Edificio();
            int recurso = TipoRecursoTests.NuevoTipoRecurso("Recurso " + marca);
            int video = NuevaSala(e, marca + "1", ajuste: s => s.VIDEOCONFERENCIA = true);
            int formacion = NuevaSala(e, marca + "2", 'F', recurso: recurso, ajuste: s => s.AUDIOVISUAL = true);
            int baja = NuevaSala(e, marca + "3", ajuste: s => s.BAJA = true);
            int otroEdificio = NuevaSala(Edificio("Otro " + marca), marca + "4");
            var alemania = new EDIFICIO { DESC_EDIFICIO = "Alemania " + marca, ID_PAIS = 49, ID_TIME_ZONE = 2 };
            alemania.Guardar();
            int otroPais = NuevaSala(alemania, marca + "5");
            Navegador n = Busqueda();
            // The baja room is missing because chkBaja is unchecked. The other four are expected
            // in creation order.
            Assert.Equal(new[] { video, formacion, otroEdificio, otroPais }, Buscar(n, Filtro()));
            // A country value that none of the rooms has gives an empty grid.
            Assert.Empty(Buscar(n, Filtro("cboPais", "351")));
            Assert.Equal(new[] { video, formacion, otroEdificio }, Buscar(n, Filtro("cboPais", "34")));
            Assert.Equal(new[] { video, formacion }, Buscar(n, Filtro("cboEdificio", e.ID_EDIFICIO.ToString())));
            Assert.Equal(new[] { formacion }, Buscar(n, Filtro("cboTipoSala", "F")));
            Assert.Equal(new[] { formacion }, Buscar(n, Filtro("cboTipoRecurso", recurso.ToString())));
            // As asserted, "a" returns the room flagged VIDEOCONFERENCIA and "v" returns the one
            // flagged AUDIOVISUAL.
            Assert.Equal(new[] { video }, Buscar(n, Filtro("cboVideoAudio", "a")));
            Assert.Equal(new[] { formacion }, Buscar(n, Filtro("cboVideoAudio", "v")));
            // With the box checked, only the baja room comes back; the active rooms are not listed
            // alongside it.
            Assert.Equal(new[] { baja }, Buscar(n, Filtro("chkBaja", "on")));
        }

        [Fact]
        public void OrdenaPorColumna()
        {
            EDIFICIO e = Edificio();
            // Capacities run opposite to the name order (A=30, B=20, C=10), so sorting by capacity
            // visibly changes the order.
            int a = NuevaSala(e, marca + "A", capacidad: 30), b = NuevaSala(e, marca + "B", capacidad: 20), c = NuevaSala(e, marca + "C", capacidad: 10);
            Navegador n = Busqueda();
            // The first click sorts by ascending capacity (C, B, A). The second reverses it and
            // marks the header with class "desc".
            n.PostBack("lnkCapacidad");
            Assert.Equal(new[] { c, b, a }, TipoRecursoTests.Codigos(n));
            n.PostBack("lnkCapacidad");
            Assert.Equal(new[] { a, b, c }, TipoRecursoTests.Codigos(n));
            Assert.Contains("class=\"desc\"", n.Html);
        }

        [Fact]
        public void PaginaElResultado()
        {
            EDIFICIO e = Edificio();
            // Names 00 to 11 keep the rooms in creation order. Twelve rooms give a full first page
            // of ten and a second page of two.
            var ids = Enumerable.Range(0, 12).Select(i => NuevaSala(e, marca + i.ToString("00"))).ToList();
            Navegador n = Busqueda();
            Assert.Equal(ids.Take(10), TipoRecursoTests.Codigos(n));
            // The grid's pager event argument "Page$2" requests the second page.
            n.PostBack("grdBuscar", "Page$2");
            Assert.Equal(ids.Skip(10), TipoRecursoTests.Codigos(n));
        }

        [Fact]
        public void ExportaElResultadoAExcel()
        {
            NuevaSala(Edificio(), marca + "X");
            Navegador n = Busqueda();
            // The export postback answers with a page that refers to Includes/ExcelReport.aspx.
            // Fetching that in the same session returns the report containing the room name.
            n.PostBack("LinkExcel");
            Assert.Contains("Includes/ExcelReport.aspx", n.Html);
            n.Get("Includes/ExcelReport.aspx");
            Assert.Contains(marca + "X", n.Html);
        }

        [Fact]
        public void AbreLaSalaElegida()
        {
            int id = NuevaSala(Edificio(), marca + "X", 'F', ajuste: s => s.EMAIL_RESPONSABLE = "marta.sanchez@grsalas.es");
            Navegador n = AbrirSala(id);
            // The opened page shows the code, the name and the approver email of the chosen room.
            Assert.Equal(id.ToString(), TipoRecursoTests.Campo(n, "txtCodigo$textBoxResultado"));
            Assert.Equal(marca + "X", TipoRecursoTests.Campo(n, "txtNombre$textBoxResultado"));
            Assert.Equal("marta.sanchez@grsalas.es", TipoRecursoTests.Campo(n, "txtEmailAprobador$textBoxResultado"));
        }

        [Fact]
        public void CreaUnaSala()
        {
            EDIFICIO e = Edificio();
            Navegador n = Busqueda();
            n.PostBack("LinkNuevo");
            // The country is posted first with its own postback, as in the browser, so the
            // building list is filled before a building is chosen.
            n.PostBack("cboPais", "", new Dictionary<string, string> { { "cboPais", "34" } });
            // chkReservable is sent under its full name, looked up with Nombre.
            n.PostBack("LinkGuardar", "", new Dictionary<string, string>
            {
                { "txtNombre$textBoxResultado", marca + "N" }, { "cboEdificio", e.ID_EDIFICIO.ToString() }, { "cboTipoSala", "N" },
                { "txtCapacidad$txtNumero", "8" }, { TipoRecursoTests.Nombre(n, "chkReservable"), "on" }
            });
            Assert.EndsWith("/BuscarSala.aspx", n.UrlActual.AbsolutePath);
            // The new room is found by marca through SALA.Listar. Single fails if the save created
            // no room or more than one.
            var leida = new SALA(SALA.Listar(marca, null, null, null, null, false, null, null, "Codigo").Single().Codigo);
            Assert.Equal(e.ID_EDIFICIO, leida.ID_EDIFICIO);
            Assert.Equal(8, leida.CAPACIDAD);
            Assert.True(leida.RESERVABLE);
        }

        [Fact]
        public void EditaDatosFotoYRecursosConSuAprobador()
        {
            int recurso = TipoRecursoTests.NuevoTipoRecurso("Recurso " + marca);
            EDIFICIO e = Edificio();
            int id = NuevaSala(e, marca + "E", 'E');
            Navegador n = AbrirSala(id);
            // A short byte array, compared byte for byte after saving.
            byte[] imagen = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            SubirFoto(n, imagen);
            // Raises the event the upload script asks the parent to raise, so the room page shows
            // the photo held in the session.
            n.Evento("ActualizarFoto");
            Assert.Contains("MuestraImagen.aspx?id=", n.Html);
            // Two resource rows are added and one is deleted, so the save below must persist
            // exactly one row, which Assert.Single checks.
            Imagen(n, "imgAdd");
            Imagen(n, "imgAdd");
            Imagen(n, "ctl03$imgBorrarRecurso");
            n.PostBack("LinkGuardar", "", new Dictionary<string, string>
            {
                { "txtNombre$textBoxResultado", marca + "E2" }, { "txtCapacidad$txtNumero", "25" },
                { "cboTipoRecurso", recurso.ToString() }, { "txtEmailResponsable$textBoxResultado", "joao.silva@grsalas.pt" }
            });
            var leida = new SALA(id);
            Assert.Equal(marca + "E2", leida.DESC_SALA);
            Assert.Equal(25, leida.CAPACIDAD);
            // IMAGEN is written only by LinkGuardar, so this shows the upload survived in the
            // session until the save.
            Assert.Equal(imagen, leida.IMAGEN.ToArray());
            SALA_TIPO_RECURSO r = Assert.Single(leida.SALA_TIPO_RECURSO);
            Assert.Equal(recurso, r.ID_TIPO_RECURSO);
            Assert.Equal("joao.silva@grsalas.pt", r.EMAIL_RESPONSABLE);

            // Una sala nueva guardada sin elegir foto no se lleva la de la sala abierta antes
            n.PostBack("LinkNuevo");
            n.PostBack("cboPais", "", new Dictionary<string, string> { { "cboPais", "34" } });
            n.PostBack("LinkGuardar", "", new Dictionary<string, string> { { "txtNombre$textBoxResultado", marca + "F" }, { "cboEdificio", e.ID_EDIFICIO.ToString() }, { "cboTipoSala", "N" } });
            // A null IMAGEN shows that the photo uploaded for the previous room was not carried
            // into the new one.
            Assert.Null(new SALA(SALA.Listar(marca + "F", null, null, null, null, false, null, null, "Codigo").Single().Codigo).IMAGEN);
        }

        [Fact]
        public void EliminaLaSalaSinReservas()
        {
            int id = NuevaSala(Edificio(), marca + "L");
            Navegador n = AbrirSala(id);
            n.PostBack("LinkEliminar");
            Assert.EndsWith("/BuscarSala.aspx", n.UrlActual.AbsolutePath);
            // Loading a deleted id leaves DESC_SALA null.
            Assert.Null(new SALA(id).DESC_SALA);
        }

        [Fact]
        public void NoEliminaLaSalaConReservasYLaDaDeBajaSiSeConfirma()
        {
            int id = NuevaSala(Edificio(), marca + "R");
            // With a reservation, LinkEliminar must not delete the room.
            Reservar(id);
            Navegador n = AbrirSala(id);
            n.PostBack("LinkEliminar");
            // The page answers with the setMensajeEliminar script, and BAJA stays false until the
            // user confirms.
            Assert.Contains("setMensajeEliminar", n.Html);
            Assert.False(new SALA(id).BAJA);
            // Confirming through EliminarRegistro sets BAJA and returns to the search.
            n.Evento("EliminarRegistro");
            Assert.EndsWith("/BuscarSala.aspx", n.UrlActual.AbsolutePath);
            Assert.True(new SALA(id).BAJA);
        }

        [Fact]
        public void VuelveALaBusquedaConElFiltro()
        {
            EDIFICIO e = Edificio();
            int formacion = NuevaSala(e, marca + "F", 'F');
            NuevaSala(e, marca + "N");
            Navegador n = Busqueda();
            Buscar(n, Filtro("cboTipoSala", "F"));
            // Row 0 is the only row, the 'F' room, because of the filter.
            n.Evento("filaSeleccionada", "0");
            n.PostBack("LinkSalir");
            Assert.EndsWith("/BuscarSala.aspx", n.UrlActual.AbsolutePath);
            // LinkSalir restores the name text, the type and the grid from the earlier search.
            Assert.Equal(marca, TipoRecursoTests.Campo(n, "txtSala$textBoxResultado"));
            Assert.Equal("F", TipoRecursoTests.Campo(n, "cboTipoSala"));
            Assert.Equal(new[] { formacion }, TipoRecursoTests.Codigos(n));
        }

        [Fact]
        public void EnModoListaDevuelveLaSalaALaVentanaPadre()
        {
            int id = NuevaSala(Edificio(), marca + "L");
            // List mode is chosen by the query string. Selecting a row then writes a script for
            // the parent window instead of opening Sala.aspx.
            Navegador n = Busqueda("BuscarSala.aspx?TipoBusqueda=lista&Fnc_Actualiza_Busqueda=ActualizaUsuario");
            n.Evento("filaSeleccionada", "0");
            Assert.Contains("window.parent.ActualizaBusquedaAbogado(" + id + ",'ActualizaAbogado');", n.Html);
        }
    }
}
