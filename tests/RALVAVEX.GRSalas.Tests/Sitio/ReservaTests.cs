/*
 * Exercises the reservation form end to end. xUnit builds a new instance for every test, and the
 * constructor saves a new user and opens a logged-in Navegador that all of that test's helpers
 * share. The two rooms are built once, lazily, and reused by every test, and each test books in
 * its own week through Dia. Nueva walks from Default.aspx to Reserva.aspx and fills country,
 * building, date, hours and room in postback order, while Serie saves reservations through the
 * business layer instead. Leer then finds the user's reservation by description in the database.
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
    /// Formulario de reserva (Reserva.aspx), usado desde la página principal por un usuario nuevo en cada prueba.
    /// </summary>
    [Collection("Sitio")]
    public class ReservaTests
    {
        /// <summary>Edificio con la sala A (normal, no reservable en fin de semana, con un tipo de recurso) y la B (de formación, con responsable).</summary>
        private static readonly Lazy<SALA[]> salas = new Lazy<SALA[]>(() =>
        {
            // One GUID suffix names the building, the resource type and both rooms; the Lazy runs
            // this once, on first access to A or B.
            string sufijo = Guid.NewGuid().ToString("N");
            // Uses the second listed time zone; Nueva checks that its description appears on the
            // page.
            var e = new EDIFICIO { DESC_EDIFICIO = "EdRes" + sufijo, ID_PAIS = 34, ID_TIME_ZONE = TIME_ZONE.Listar()[1].Codigo };
            e.Guardar();
            var t = new TIPO_RECURSO { DESC_TIPO_RECURSO = "RecRes" + sufijo };
            t.Guardar();
            var a = new SALA { EDIFICIO = e, DESC_SALA = "A" + sufijo, TIPO_SALA = 'N', RESERVABLE = true };
            // Room A offers the new resource type, which AnadirYQuitarRecursosYAsistentes adds to
            // a reservation.
            a.SALA_TIPO_RECURSO.Add(new SALA_TIPO_RECURSO { ID_TIPO_RECURSO = t.ID_TIPO_RECURSO });
            a.Guardar();
            // Room B is of type F, bookable on weekends and with a responsible email; booking it
            // shows the pending-approval notice.
            var b = new SALA { EDIFICIO = e, DESC_SALA = "B" + sufijo, TIPO_SALA = 'F', RESERVABLE = true, RESERVABLE_FIN_DE_SEMANA = true, EMAIL_RESPONSABLE = "luis.martinez@grsalas.es" };
            b.Guardar();
            // Rooms are reloaded by id, so later reads such as A.EDIFICIO.TIME_ZONE and
            // A.SALA_TIPO_RECURSO come from the stored rows.
            return new[] { new SALA(a.ID_SALA), new SALA(b.ID_SALA) };
        });
        private static SALA A { get { return salas.Value[0]; } }
        private static SALA B { get { return salas.Value[1]; } }

        private readonly string email = "reserva." + Guid.NewGuid().ToString("N").Substring(0, 10) + "@grsalas.es";
        private readonly Navegador n;

        public ReservaTests()
        {
            new USUARIO { NOMBRE = "Rosa", APELLIDO1 = "Prueba", EMAIL = email, ACTIVO = true }.Guardar();
            n = Navegador.Conectado(email);
        }

        /// <summary>Día laborable (o sábado) a unas semanas vista, distinto en cada prueba.</summary>
        private static DateTime Dia(int semana, DayOfWeek dia = DayOfWeek.Tuesday)
        {
            DateTime d = DateTime.Today.AddDays(7 * semana);
            // Moves forward to the requested weekday within seven days: from a Friday (5) to a
            // Tuesday (2) the offset is (2 - 5 + 7) % 7 = 4, and when d already is that weekday it
            // is 0.
            return d.AddDays(((int)dia - (int)d.DayOfWeek + 7) % 7);
        }

        /// <summary>Nueva reserva desde la página principal: país, edificio, fecha, horas y, si se indica, sala.</summary>
        private void Nueva(DateTime fecha, string horaIni, string horaFin, SALA sala, string descripcion)
        {
            n.Get("Default.aspx");
            // Posting the new-reservation button moves from the home page to Reserva.aspx.
            n.Post(new Dictionary<string, string> { { "ctl00$Contenido$btnNuevo", "Nueva reserva" } });
            Assert.EndsWith("/Reserva.aspx", n.UrlActual.AbsolutePath);
            n.PostBack("cboPais", "", new Dictionary<string, string> { { "cboPais", "34" } });
            // Every reservation made here uses room A's building, which room B shares.
            n.PostBack("cboEdificio", "", new Dictionary<string, string> { { "cboEdificio", A.ID_EDIFICIO.ToString() } });
            Assert.Contains(A.EDIFICIO.TIME_ZONE.DESC_TIME_ZONE, n.Html);
            // The date goes through the CalcularPeriodicidadSalas event and the hours through
            // CalcularSalas, with txtHoraFin as its argument, before any room is chosen.
            n.Evento("CalcularPeriodicidadSalas", "", new Dictionary<string, string> { { "dpFechaInicio$TextBoxResultado", fecha.ToString("dd/MM/yyyy") } });
            n.Evento("CalcularSalas", "txtHoraFin", new Dictionary<string, string> { { "txtHoraInicio$TextBoxResultado", horaIni }, { "txtHoraFin$TextBoxResultado", horaFin } });
            // When sala is null no room is chosen, and callers either pick one in the grid or
            // expect the save to fail.
            if (sala != null)
                n.PostBack("cboSala", "", new Dictionary<string, string> { { "cboSala", sala.ID_SALA.ToString() } });
            // A plain post stores the description and an observations text built from it, which
            // the first test checks.
            n.Post(new Dictionary<string, string> { { "txtDescripcion$textBoxResultado", descripcion }, { "txtObservaciones$textBoxResultado", "Obs " + descripcion } });
        }

        /// <summary>Pulsa el botón (submit o imagen) cuyo nombre acaba en el sufijo.</summary>
        private void Pulsar(string sufijo, Dictionary<string, string> campos = null)
        {
            // Matches the first submit or image input whose name ends with the suffix; group 1
            // holds the type and group 2 the full name.
            Match m = Regex.Match(n.Html, "<input type=\"(submit|image)\" name=\"([^\"]*" + Regex.Escape(sufijo) + ")\"");
            campos = campos ?? new Dictionary<string, string>();
            // Image buttons post as name.x and name.y click coordinates, and submit buttons as
            // their name with any value, as browsers send them.
            if (m.Groups[1].Value == "image") { campos[m.Groups[2].Value + ".x"] = "5"; campos[m.Groups[2].Value + ".y"] = "5"; }
            else campos[m.Groups[2].Value] = "x";
            n.Post(campos);
        }

        private void Guardar() { n.PostBack("LinkGuardar"); }

        /// <summary>Abre desde la página principal la fila de la reserva (y repetición), la serie entera o solo esa repetición.</summary>
        private void Abrir(int idReserva, int idRepeticion = 1, bool soloRepeticion = false)
        {
            n.Get("Default.aspx");
            // Collects the grid's hidden reservation and repetition ids in page order, so they
            // alternate: reservation, repetition, reservation, repetition.
            var filas = Regex.Matches(n.Html, "value=\"(\\d+)\" name=\"[^\"]*grdMisReservas\\$ctl\\d+\\$txtRe(?:serva|peticion)\\$").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            // Row i pairs entries 2i and 2i+1: eight values give four rows, and positions 2 and 3
            // form row 1; Single fails unless exactly one row matches both ids.
            int fila = Enumerable.Range(0, filas.Count / 2).Single(i => filas[2 * i] == idReserva.ToString() && filas[2 * i + 1] == idRepeticion.ToString());
            n.Evento("filaSeleccionadaMisReservas", fila.ToString());
            // A series makes the page ask whether to open the whole reservation or one repetition;
            // value 0 opens only the repetition and 1 opens the series.
            if (n.Html.Contains("rdbAbrirReserva"))
                n.Post(new Dictionary<string, string> { { "rdbAbrirReserva", soloRepeticion ? "0" : "1" }, { "ctl00$Contenido$btnAceptar", "Aceptar" } });
            Assert.EndsWith("/Reserva.aspx", n.UrlActual.AbsolutePath);
        }

        /// <summary>Reserva del usuario con esa descripción, leída de la base de datos (null si no hay).</summary>
        private RESERVA Leer(string descripcion)
        {
            // Searches the user's reservations by description, then reloads the full entity by id.
            var fila = RESERVA.Listar_MisReservas(email, "Fecha").Cast<RESERVA.FILA_LISTADO>().FirstOrDefault(f => f.DESCRIPCION == descripcion);
            return fila == null ? null : new RESERVA(fila.ID_RESERVA);
        }

        /// <summary>Reserva de n días seguidos de 9:00 a 10:00 en la sala A, guardada por la capa de negocio.</summary>
        private RESERVA Serie(DateTime fecha, int dias, string descripcion)
        {
            // Daily frequency with interval 1 gives dias consecutive days starting at fecha.
            var r = new RESERVA { SALA = A, FECHA_INI = fecha, HORA_INI = new TimeSpan(9, 0, 0), HORA_FIN = new TimeSpan(10, 0, 0), TIPO_FRECUENCIA = 'D', INTERVALO = 1,
                REPETICIONES = dias, DESCRIPCION = descripcion, EMAIL_PETICIONARIO = email, EMAIL_SOLICITANTE = email, NOMBRE_SOLICITANTE = "Rosa Prueba" };
            // CalculaDatos is called before Guardar, in that order.
            r.CalculaDatos();
            r.Guardar();
            return r;
        }

        [Fact]
        public void CrearReservaDeUnaSalaDeLaLista()
        {
            Nueva(Dia(3), "10:00", "11:30", A, "Reunion de equipo");
            Guardar();
            Assert.EndsWith("/Default.aspx", n.UrlActual.AbsolutePath);
            Assert.Contains("value=\"Reunion de equipo\"", n.Html);
            RESERVA r = Leer("Reunion de equipo");
            Assert.Equal(new object[] { A.ID_SALA, Dia(3), new TimeSpan(10, 0, 0), new TimeSpan(11, 30, 0), "Obs Reunion de equipo", email },
                new object[] { r.ID_SALA, r.FECHA_INI, r.HORA_INI, r.HORA_FIN, r.OBSERVACIONES, r.EMAIL_SOLICITANTE });
        }

        [Fact]
        public void CrearReservaSeleccionandoHorasEnLaRejillaConAvisoDeAprobacion()
        {
            Nueva(Dia(4), "", "", null, "Celdas");
            // With no hours posted the page renders the grid script; the ActualizarSalaHorario
            // event then posts what a cell selection would send: the date, room B and the hours.
            Assert.Contains("Principio(", n.Html);
            n.Evento("ActualizarSalaHorario", "", new Dictionary<string, string> { { "hiddenFecha", Dia(4).ToString("dd/MM/yyyy") },
                { "hiddenIdSala", B.ID_SALA.ToString() }, { "hiddenHoraInicio", "16:00" }, { "hiddenHoraFin", "17:30" } });
            Guardar();
            Assert.Contains("pendiente de la aprobaci", n.Html);
            RESERVA r = Leer("Celdas");
            Assert.Equal(new object[] { B.ID_SALA, Dia(4), new TimeSpan(16, 0, 0), new TimeSpan(17, 30, 0) }, new object[] { r.ID_SALA, r.FECHA_INI, r.HORA_INI, r.HORA_FIN });
        }

        [Fact]
        public void EditarYBorrarReserva()
        {
            RESERVA r = Serie(Dia(5), 1, "Editar");
            Abrir(r.ID_RESERVA);
            n.Post(new Dictionary<string, string> { { "txtHoraInicio$TextBoxResultado", "12:00" }, { "txtHoraFin$TextBoxResultado", "13:00" } });
            Guardar();
            // A one-day series has a single repetition, whose start hour reflects the edit.
            Assert.Equal(new TimeSpan(12, 0, 0), new RESERVA(r.ID_RESERVA).RESERVA_REPETICION.Single().HORA_INI);
            Abrir(r.ID_RESERVA);
            n.PostBack("LinkEliminar");
            Assert.Null(Leer("Editar"));
        }

        [Fact]
        public void EditarYBorrarUnaRepeticionAparteDeLaSerie()
        {
            // Three consecutive days from a Monday, so every repetition falls on a weekday in room
            // A.
            RESERVA r = Serie(Dia(6, DayOfWeek.Monday), 3, "Serie");
            Abrir(r.ID_RESERVA, 2, true);
            n.Post(new Dictionary<string, string> { { "txtHoraInicio$TextBoxResultado", "15:00" }, { "txtHoraFin$TextBoxResultado", "16:00" } });
            Guardar();
            Abrir(r.ID_RESERVA, 3, true);
            n.PostBack("LinkEliminar");
            var reps = new RESERVA(r.ID_RESERVA).RESERVA_REPETICION;
            // Repetition 1 keeps 09:00, repetition 2 has the edited 15:00, and repetition 3 is
            // gone.
            Assert.Equal(new[] { "1 09:00", "2 15:00" }, reps.Select(x => x.ID_REPETICION + " " + x.HORA_INI.ToString("hh\\:mm")));
        }

        [Fact]
        public void AnadirYQuitarRecursosYAsistentes()
        {
            Nueva(Dia(7), "10:00", "11:00", A, "Recursos");
            // Each Pulsar adds a row to its grid, and the next post fills those rows through their
            // ctl02 fields.
            Pulsar("imgAdd");
            Assert.Contains("value=\"" + A.SALA_TIPO_RECURSO[0].ID_TIPO_RECURSO + "\">RecRes", n.Html);
            Pulsar("imgAddAsistente");
            n.Post(new Dictionary<string, string> { { "grdRecursosSala$ctl02$cboTipoRecurso", A.SALA_TIPO_RECURSO[0].ID_TIPO_RECURSO.ToString() },
                { "grdAsistentes$ctl02$txtEmail", "marta.sanchez@grsalas.es" }, { "grdAsistentes$ctl02$txtNombreCompleto", "Marta Sánchez Gil" } });
            Guardar();
            RESERVA r = Leer("Recursos");
            Assert.Equal(A.SALA_TIPO_RECURSO[0].ID_TIPO_RECURSO, r.RESERVA_TIPO_RECURSO.Single().ID_TIPO_RECURSO);
            Assert.Equal("marta.sanchez@grsalas.es", r.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE.Single().EMAIL_ASISTENTE);
            Abrir(r.ID_RESERVA);
            Pulsar("grdRecursosSala$ctl02$btnBorrar");
            Pulsar("grdAsistentes$ctl02$btnBorrar");
            Guardar();
            r = Leer("Recursos");
            Assert.Empty(r.RESERVA_TIPO_RECURSO);
            // Removing the only attendee leaves no convocation at all, rather than an empty one.
            Assert.Null(r.RESERVA_CONVOCATORIA);
        }

        [Fact]
        public void CambiarElSolicitanteYVolverAMi()
        {
            Nueva(Dia(8), "10:00", "11:00", A, "Solicitante");
            // The event argument is a name and an email separated by a comma; the petitioner stays
            // the logged-in user.
            n.Evento("ActualizarSolicitante", "Luis Martínez Ruiz,luis.martinez@grsalas.es");
            Guardar();
            RESERVA r = Leer("Solicitante");
            Assert.Equal(new[] { "luis.martinez@grsalas.es", "Luis Martínez Ruiz", email }, new[] { r.EMAIL_SOLICITANTE, r.NOMBRE_SOLICITANTE, r.EMAIL_PETICIONARIO });
            Abrir(r.ID_RESERVA);
            // Clearing the requester restores the logged-in user; the name is trimmed before the
            // comparison.
            Pulsar("btnSolicitanteVaciar");
            Guardar();
            r = Leer("Solicitante");
            Assert.Equal(new[] { email, "Rosa Prueba" }, new[] { r.EMAIL_SOLICITANTE, r.NOMBRE_SOLICITANTE.Trim() });
        }

        [Fact]
        public void SinSalaOConHorasIncorrectasNoSeGuarda()
        {
            Nueva(Dia(9), "10:00", "11:00", null, "SinSala");
            Guardar();
            // Without a room the save fails with an error; the test then chooses a room and sets
            // the end hour before the start hour.
            Assert.Contains("MostrarMensaje('error'", n.Html);
            n.PostBack("cboSala", "", new Dictionary<string, string> { { "cboSala", A.ID_SALA.ToString() } });
            n.Post(new Dictionary<string, string> { { "txtHoraInicio$TextBoxResultado", "12:00" }, { "txtHoraFin$TextBoxResultado", "11:00" } });
            Guardar();
            Assert.Contains("La hora de inicio debe ser anterior a la", n.Html);
            Assert.Null(Leer("SinSala"));
        }

        [Fact]
        public void FinDeSemanaEnSalaNoReservableSePideConfirmacionYSeRechaza()
        {
            // A Saturday in room A, which cannot be booked on weekends.
            Nueva(Dia(10, DayOfWeek.Saturday), "10:00", "11:00", A, "Sabado");
            Guardar();
            // Saving first emits a confirm that calls GuardarSalir; raising that event stands for
            // accepting it, and the save is still rejected.
            Assert.Contains("{GuardarSalir();}", n.Html);
            n.Evento("GuardarSalir");
            Assert.Contains("MostrarMensaje('error'", n.Html);
            Assert.Null(Leer("Sabado"));
        }
    }
}
