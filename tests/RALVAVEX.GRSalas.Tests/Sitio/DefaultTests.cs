/*
 * Tests the home page's three grids: own bookings, bookings in rooms the user is responsible for,
 * and managed resources. Each test creates its data through the business classes, then drives the
 * page with Navegador. Every test names its data with a GUID prefix and finds its row by that
 * text, paging forward when needed. It then acts through page events or postbacks and checks both
 * the HTML and the stored state. Each test deletes its booking in finally; the rooms, buildings
 * and resource types it created remain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using RALVAVEX.GRSalas.BC;
using Xunit;

namespace RALVAVEX.GRSalas.Tests
{
    /// <summary>
    /// Página principal (Default.aspx): mis reservas, reservas de mis salas y recursos que gestiono.
    /// </summary>
    [Collection("Sitio")]
    public class DefaultTests
    {
        /// <summary>
        /// The fixture's sample user and a second user. Rooms default to the first as responsible,
        /// and bookings to the second as requester.
        /// </summary>
        private const string Ana = SitioFixture.UsuarioEjemplo, Luis = "luis.martinez@grsalas.es";
        private static readonly Random azar = new Random();

        /// <summary>Sala de formación nueva (con su edificio) de la que Ana es responsable (salvo que se indique otro), y de su recurso si se pide.</summary>
        private static SALA Sala(string nombre, TIPO_RECURSO recurso = null, string responsable = Ana)
        {
            // Each room gets its own building, using the first time zone that TIME_ZONE.Listar
            // returns.
            var e = new EDIFICIO { DESC_EDIFICIO = "Edif " + nombre, ID_PAIS = 34, ID_TIME_ZONE = TIME_ZONE.Listar()[0].Codigo };
            e.Guardar();
            var s = new SALA { EDIFICIO = e, DESC_SALA = "Sala " + nombre, TIPO_SALA = 'F', RESERVABLE = true, RESERVABLE_FIN_DE_SEMANA = true, EMAIL_RESPONSABLE = responsable };
            // The room's resource names the sample user as its responsible, which puts its
            // requests in the managed-resources grid.
            if (recurso != null)
                s.SALA_TIPO_RECURSO.Add(new SALA_TIPO_RECURSO { ID_TIPO_RECURSO = recurso.ID_TIPO_RECURSO, EMAIL_RESPONSABLE = Ana });
            s.Guardar();
            return s;
        }

        /// <summary>Reserva pedida por Ana, diaria de n repeticiones (de 9:00 a 10:00) en una fecha pasada al azar, con el recurso
        /// pedido en cada una; queda pendiente si el responsable de la sala no es el solicitante.</summary>
        private static RESERVA Reserva(SALA sala, string descripcion, int n = 1, TIPO_RECURSO recurso = null, string solicitante = Luis)
        {
            // FECHA_INI is a random day within 3000 days of a fixed base. A single booking gets no
            // frequency letter, while n above 1 gives a daily series.
            var r = new RESERVA { SALA = sala, DESCRIPCION = descripcion, EMAIL_SOLICITANTE = solicitante, NOMBRE_SOLICITANTE = solicitante, EMAIL_PETICIONARIO = Ana,
                FECHA_INI = new DateTime(2001, 1, 1).AddDays(azar.Next(3000)), HORA_INI = new TimeSpan(9, 0, 0), HORA_FIN = new TimeSpan(10, 0, 0),
                TIPO_FRECUENCIA = n > 1 ? 'D' : (char?)null, INTERVALO = 1, REPETICIONES = n };
            r.CalculaDatos();
            // Resource requests are added after CalculaDatos, one per repetition then in the
            // collection, and all are saved with the booking.
            if (recurso != null)
                foreach (RESERVA_REPETICION rep in r.RESERVA_REPETICION)
                    rep.RESERVA_REPETICION_TIPO_RECURSO.Add(new RESERVA_REPETICION_TIPO_RECURSO { ID_TIPO_RECURSO = recurso.ID_TIPO_RECURSO });
            r.Guardar();
            return r;
        }

        private static TIPO_RECURSO Recurso(string nombre)
        {
            var t = new TIPO_RECURSO { DESC_TIPO_RECURSO = "Rec " + nombre };
            t.Guardar();
            return t;
        }

        private static string Unico(string prefijo) { return prefijo + Guid.NewGuid().ToString("N"); }

        /// <summary>Filas de datos (HTML) de la página actual de la rejilla.</summary>
        private static List<string> Filas(string html, string rejilla)
        {
            // Takes the first table whose id contains the grid name, up to the nearest closing
            // tag. It then keeps only rows holding a txtReserva input, which leaves out header and
            // pager rows.
            string tabla = Regex.Match(html, "<table[^>]*id=\"[^\"]*" + rejilla + "\".*?</table>", RegexOptions.Singleline).Value;
            return Regex.Matches(tabla, "<tr.*?</tr>", RegexOptions.Singleline).Cast<Match>().Select(m => m.Value).Where(f => f.Contains("txtReserva")).ToList();
        }

        /// <summary>Valor de la caja de texto de la fila (txtFecha, txtEstado...).</summary>
        private static string Valor(string fila, string nombre)
        {
            // After the field name there must be a "$" or a closing quote, so a longer name that
            // starts the same way does not match. A missing input gives an empty string.
            string caja = Regex.Match(fila, "<input[^>]*\\$" + nombre + "[$\"][^>]*>").Value;
            return WebUtility.HtmlDecode(Regex.Match(caja, "value=\"([^\"]*)\"").Groups[1].Value);
        }

        /// <summary>Índice en su página de la fila de la rejilla que contiene el texto, pasando de página hasta encontrarla.</summary>
        private static int Fila(Navegador n, string rejilla, string texto)
        {
            // Checks the current page, then requires a pager link for the next page number before
            // posting back; quotes may be raw or encoded as &#39;. If the row is on no page, the
            // assertion fails rather than looping forever. The browser is left on the page holding
            // the row, and the returned index counts from that page.
            for (int pagina = 2; ; pagina++)
            {
                int i = Filas(n.Html, rejilla).FindIndex(f => f.Contains(texto));
                if (i >= 0) return i;
                Assert.Matches("\\$" + rejilla + "(&#39;|'),(&#39;|')Page\\$" + pagina + "(&#39;|')", n.Html);
                n.PostBack(rejilla, "Page$" + pagina);
            }
        }

        /// <summary>Evento de la página con la casilla chkSeleccionar de la fila marcada.</summary>
        private static void Marcar(Navegador n, string rejilla, string texto, string evento)
        {
            string fila = Filas(n.Html, rejilla)[Fila(n, rejilla, texto)];
            // Reads the checkbox's full posted name from the row and sends it as "on" with the
            // event, as a checked box would be posted.
            string casilla = Regex.Match(fila, "name=\"([^\"]*chkSeleccionar)\"").Groups[1].Value;
            n.Evento(evento, "", new Dictionary<string, string> { [casilla] = "on" });
        }

        [Fact]
        public void MuestraMisReservasLasDeMisSalasYLosRecursosQueGestiono()
        {
            string p = Unico("Def");
            TIPO_RECURSO t = Recurso(p);
            // The sample user owns the room and the requester is the other user, so the booking is
            // pending and shows in all three grids.
            RESERVA r = Reserva(Sala(p, t), p, 1, t);
            try
            {
                Navegador n = Navegador.Conectado();
                // Only the headings are checked, since the counts depend on other data.
                Assert.Matches("Mis reservas \\(\\d+\\)", n.Html);
                Assert.Matches("Reservas pendientes de aprobar \\(\\d+\\)", n.Html);
                Assert.Matches("Recursos pendientes de aprobar \\(\\d+\\)", n.Html);
                string fila = Filas(n.Html, "grdMisReservas")[Fila(n, "grdMisReservas", p)];
                // Dates are compared in dd/MM/yyyy form and hours as HH:mm.
                Assert.Equal(r.FECHA_INI.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), Valor(fila, "txtFecha"));
                Assert.Equal("09:00", Valor(fila, "txtHoraInicio"));
                Assert.Equal("Pendiente", Valor(fila, "txtEstado"));
                Assert.Equal("España", Valor(fila, "txtDescPais"));
                Assert.Contains("Sala " + p, Filas(n.Html, "grdMisSalas")[Fila(n, "grdMisSalas", p)]);
                Assert.Contains("Rec " + p, Filas(n.Html, "grdMisRecursos")[Fila(n, "grdMisRecursos", p)]);
            }
            finally { r.Borrar(); }
        }

        [Fact]
        public void OrdenaCadaRejillaPorCadaCabecera()
        {
            string p = Unico("Ord");
            TIPO_RECURSO t = Recurso(p);
            RESERVA r = Reserva(Sala(p, t), p, 3, t);
            try
            {
                Navegador n = Navegador.Conectado();
                foreach (string rejilla in new[] { "grdMisReservas", "grdMisSalas", "grdMisRecursos" })
                {
                    // Sort links are taken from __doPostBack targets inside the grid whose control
                    // id starts with lnk; Distinct drops repeats. Every postback must mark its
                    // header cell with class asc or desc.
                    var enlaces = Regex.Matches(n.Html, "__doPostBack\\((?:&#39;|')([^'&]*\\$" + rejilla + "\\$[^'&]*\\$lnk\\w+)").Cast<Match>()
                        .Select(m => m.Groups[1].Value).Distinct().ToList();
                    Assert.True(enlaces.Count >= 7, rejilla);
                    Func<string, string> cabecera = enlace => "<th[^>]*class=\"(asc|desc)\"[^>]*>\\s*<a[^>]*" + Regex.Escape(enlace);
                    foreach (string enlace in enlaces)
                    {
                        n.PostBack(enlace);
                        Assert.Matches(cabecera(enlace), n.Html);
                    }
                    // Por fecha (dos veces, un sentido y el otro): la página sigue el sentido que marca la cabecera
                    string fecha = enlaces.Single(e => e.EndsWith("$lnkFecha"));
                    var sentidos = new List<bool>();
                    // Clicking the date header twice must flip its direction. Each time, the dates
                    // on the page must follow the direction the header reports.
                    for (int vez = 0; vez < 2; vez++)
                    {
                        n.PostBack(fecha);
                        bool asc = Regex.Match(n.Html, cabecera(fecha)).Groups[1].Value == "asc";
                        sentidos.Add(asc);
                        var fechas = Filas(n.Html, rejilla).Select(f => DateTime.ParseExact(Valor(f, "txtFecha"), "dd/MM/yyyy", CultureInfo.InvariantCulture)).ToList();
                        Assert.Equal(asc ? fechas.OrderBy(f => f) : fechas.OrderByDescending(f => f), fechas);
                    }
                    Assert.NotEqual(sentidos[0], sentidos[1]);
                }
            }
            finally { r.Borrar(); }
        }

        [Fact]
        public void PaginaCadaRejilla()
        {
            string p = Unico("Pag");
            TIPO_RECURSO t = Recurso(p);
            // Eleven repetitions overflow a ten-row page, so page 2 exists in every grid.
            RESERVA r = Reserva(Sala(p, t), p, 11, t);
            try
            {
                Navegador n = Navegador.Conectado();
                foreach (string rejilla in new[] { "grdMisReservas", "grdMisSalas", "grdMisRecursos" })
                {
                    // Rows are keyed by booking and repetition number, and the two pages must
                    // share none.
                    var primera = Filas(n.Html, rejilla).Select(f => Valor(f, "txtReserva") + "/" + Valor(f, "txtRepeticion")).ToList();
                    n.PostBack(rejilla, "Page$2");
                    var segunda = Filas(n.Html, rejilla).Select(f => Valor(f, "txtReserva") + "/" + Valor(f, "txtRepeticion")).ToList();
                    Assert.Equal(10, primera.Count);
                    Assert.NotEmpty(segunda);
                    Assert.Empty(primera.Intersect(segunda));
                }
            }
            finally { r.Borrar(); }
        }

        [Fact]
        public void ApruebaLasReservasMarcadasYAvisaSiNoHayNinguna()
        {
            string p = Unico("Apr");
            RESERVA r = Reserva(Sala(p), p);
            try
            {
                Navegador n = Navegador.Conectado();
                // Firing the event with nothing checked gives the selection warning.
                n.Evento("AprobarMisReservasSalas");
                Assert.Contains("Debe seleccionar algún registro.", n.Html);
                Marcar(n, "grdMisSalas", p, "AprobarMisReservasSalas");
                Assert.Contains("Reservas aprobadas", n.Html);
                Assert.Equal('A', new RESERVA(r.ID_RESERVA).RESERVA_REPETICION[0].ESTADO);
                // Approved rows leave the pending grid.
                Assert.DoesNotContain(p, string.Concat(Filas(n.Html, "grdMisSalas")));
            }
            finally { r.Borrar(); }
        }

        [Fact]
        public void RechazaLasReservasMarcadas()
        {
            string p = Unico("Rec");
            RESERVA r = Reserva(Sala(p), p);
            try
            {
                Navegador n = Navegador.Conectado();
                Marcar(n, "grdMisSalas", p, "RechazarMisReservasSalas");
                Assert.Contains("Reservas canceladas", n.Html);
                Assert.Equal('C', new RESERVA(r.ID_RESERVA).RESERVA_REPETICION[0].ESTADO);
            }
            finally { r.Borrar(); }
        }

        [Fact]
        public void MuestraLosErroresDeCorreoAlAprobar()
        {
            string p = Unico("Cor");
            // The requester address holds an apostrophe and a backslash, so the error alert has to
            // escape them.
            RESERVA r = Reserva(Sala(p), p, solicitante: "d'correo\\no-valido-" + p);
            try
            {
                Navegador n = Navegador.Conectado();
                Marcar(n, "grdMisSalas", p, "AprobarMisReservasSalas");
                // La dirección va entera y escapada en la cadena del aviso: el apóstrofo y la barra invertida se muestran como tales
                Assert.Matches("alert \\('No se han podido enviar los correos a[^']*d\\\\u0027correo\\\\\\\\no-valido-" + p, n.Html);
                // A reload no longer shows the error, so it appears only once.
                n.Get("Default.aspx");
                Assert.DoesNotContain("no-valido-" + p, n.Html);
            }
            finally { r.Borrar(); }
        }

        [Fact]
        public void ApruebaLosRecursosMarcados()
        {
            string p = Unico("ApR");
            TIPO_RECURSO t = Recurso(p);
            RESERVA r = Reserva(Sala(p, t), p, 1, t);
            try
            {
                Navegador n = Navegador.Conectado();
                Marcar(n, "grdMisRecursos", p, "AprobarMisReservasRecursos");
                Assert.Contains("Reservas aprobadas", n.Html);
                // Approving a resource sets GESTIONADO on that repetition's resource request.
                Assert.True(new RESERVA(r.ID_RESERVA).RESERVA_REPETICION[0].RESERVA_REPETICION_TIPO_RECURSO[0].GESTIONADO);
                Assert.DoesNotContain(p, string.Concat(Filas(n.Html, "grdMisRecursos")));
            }
            finally { r.Borrar(); }
        }

        [Fact]
        public void AbreUnaReservaSimpleDesdeSuFila()
        {
            string p = Unico("Abr");
            RESERVA r = Reserva(Sala(p), p);
            try
            {
                Navegador n = Navegador.Conectado();
                // A single booking opens straight in Reserva.aspx, with no choice dialog.
                n.Evento("filaSeleccionadaMisReservas", Fila(n, "grdMisReservas", p).ToString());
                Assert.EndsWith("/Reserva.aspx", n.UrlActual.AbsolutePath);
                Assert.Contains(p, n.Html);
            }
            finally { r.Borrar(); }
        }

        [Fact]
        public void AbreLaRepeticionOLaSerieDeUnaReservaPeriodica()
        {
            string p = Unico("Ser");
            RESERVA r = Reserva(Sala(p), p, 3);
            try
            {
                // Option 0 opens the chosen repetition, so txtIdRepeticion carries its number;
                // option 1 opens the series and leaves it empty. Each option gets a fresh session.
                foreach (string opcion in new[] { "0", "1" })
                {
                    Navegador n = Navegador.Conectado();
                    int i = Fila(n, "grdMisReservas", p);
                    string repeticion = Valor(Filas(n.Html, "grdMisReservas")[i], "txtRepeticion");
                    n.Evento("filaSeleccionadaMisReservas", i.ToString());
                    // For a series, the page shows the choice dialog in place of the grid.
                    Assert.Contains("¿Qué desea abrir?", n.Html);
                    Assert.DoesNotContain("grdMisReservas", n.Html);
                    n.Post(new Dictionary<string, string> { ["rdbAbrirReserva"] = opcion, ["btnAceptar"] = "Aceptar" });
                    Assert.EndsWith("/Reserva.aspx", n.UrlActual.AbsolutePath);
                    Assert.Equal(opcion == "0" ? repeticion : "", Valor(n.Html, "txtIdRepeticion"));
                }
            }
            finally { r.Borrar(); }
        }

        [Fact]
        public void NuevaReservaAbreReservaVaciaTrasCancelarLaSerie()
        {
            string p = Unico("Nue");
            RESERVA r = Reserva(Sala(p), p, 2);
            try
            {
                Navegador n = Navegador.Conectado();
                n.Evento("filaSeleccionadaMisReservas", Fila(n, "grdMisReservas", p).ToString());
                // Cancelling the dialog brings the grid back; the new-booking button then opens an
                // empty form.
                n.Post(new Dictionary<string, string> { ["btnCancelar"] = "Cancelar" });
                Assert.DoesNotContain("¿Qué desea abrir?", n.Html);
                Assert.NotEmpty(Filas(n.Html, "grdMisReservas"));
                n.Post(new Dictionary<string, string> { ["btnNuevo"] = "Nueva reserva" });
                Assert.EndsWith("/Reserva.aspx", n.UrlActual.AbsolutePath);
                Assert.Contains("$txtDescripcion$", n.Html);
                Assert.Equal("", Valor(n.Html, "txtDescripcion"));
            }
            finally { r.Borrar(); }
        }

        [Fact]
        public void MuestraUnaSolaVezElAvisoQueDejaReservaAlGuardar()
        {
            string p = Unico("Avi");
            // The other user owns the room and the sample user is the requester, so saving leaves
            // the booking pending.
            RESERVA r = Reserva(Sala(p, null, Luis), p, solicitante: Ana);
            try
            {
                Navegador n = Navegador.Conectado();
                n.Evento("filaSeleccionadaMisReservas", Fila(n, "grdMisReservas", p).ToString());
                n.PostBack("LinkGuardar");
                // Saving goes back home with a notice naming the booking, and a second load no
                // longer shows it.
                Assert.EndsWith("/Default.aspx", n.UrlActual.AbsolutePath);
                Assert.Contains("La reserva " + p + " queda pendiente", n.Html);
                n.Get("Default.aspx");
                Assert.DoesNotContain("La reserva " + p, n.Html);
            }
            finally { r.Borrar(); }
        }
    }
}
