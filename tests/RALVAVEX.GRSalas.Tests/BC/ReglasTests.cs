/*
 * Checks the booking rules of RESERVA and the availability listing of SALA against the real
 * database, through the connection string named "conex". Each test inserts its own room, with a
 * GUID in its description, under one building row. That building is created on first use and
 * shared by the whole class, so tests never see each other's bookings. Reservations are built in
 * memory by NuevaReserva and saved with Guardar. The tests then query RESERVA and
 * RESERVA_REPETICION directly, reading repetitions in ID_REPETICION order.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Linq.Dynamic;
using Dapper;
using Npgsql;
using Ralsara.ExceptionManagement;
using RALVAVEX.GRSalas.BC;
using Xunit;

namespace RALVAVEX.GRSalas.Tests.BC
{
    /// <summary>
    /// Reglas de reserva (RESERVA.Reglas, SALA.Disponibilidad) contra la base de datos grsalas.
    /// </summary>
    [Collection("Sitio")]
    public class ReglasTests
    {
        /// <summary>
        /// Base day, which is a Monday; the overlap test starts a series on the day before it so
        /// that the series runs into it.
        /// </summary>
        private static readonly DateTime Lunes = new DateTime(2031, 3, 3);
        /// <summary>
        /// Building shared by every room the class creates. Lazy runs the INSERT only once, on the
        /// first read of Value, and RETURNING hands back the new key. The GUID keeps the
        /// description distinct between runs.
        /// </summary>
        private static readonly Lazy<int> edificio = new Lazy<int>(() => Bd().ExecuteScalar<int>(
            "INSERT INTO EDIFICIO (DESC_EDIFICIO, ID_PAIS, ID_TIME_ZONE) VALUES (@d, 34, 1) RETURNING ID_EDIFICIO", new { d = "Reglas " + Guid.NewGuid() }));

        /// <summary>
        /// Returns an unopened connection; Dapper's extension methods open and close it around each
        /// call, and callers dispose it with using.
        /// </summary>
        private static NpgsqlConnection Bd()
        {
            return new NpgsqlConnection(ConfigurationManager.ConnectionStrings["conex"].ConnectionString);
        }

        /// <summary>
        /// Inserts a room in the shared building and returns its key. Passing a responsible email
        /// switches TIPO_SALA from "N" to "F" and stores that email; the approval tests rely on
        /// such rooms. finDeSemana false makes the room unbookable at weekends.
        /// </summary>
        private static int NuevaSala(bool finDeSemana = true, string responsable = null)
        {
            using (var c = Bd())
                return c.ExecuteScalar<int>("INSERT INTO SALA (ID_EDIFICIO, DESC_SALA, TIPO_SALA, RESERVABLE_FIN_DE_SEMANA, EMAIL_RESPONSABLE) " +
                    "VALUES (@e, @d, @t, @finDeSemana, @responsable) RETURNING ID_SALA",
                    new { e = edificio.Value, d = "Sala " + Guid.NewGuid(), t = responsable == null ? "N" : "F", finDeSemana, responsable });
        }

        /// <summary>
        /// Builds an unsaved daily series of the given length from one date. Hours are decimal, so
        /// 10.5 becomes 10:30. FECHA_FIN starts equal to FECHA_INI, and CalculaDatos runs last so
        /// it sees every field set here.
        /// </summary>
        private static RESERVA NuevaReserva(int idSala, DateTime fecha, double horaIni, double horaFin, int repeticiones = 1, string solicitante = null)
        {
            RESERVA r = new RESERVA();
            r.SALA = new SALA(idSala);
            r.FECHA_INI = r.FECHA_FIN = fecha;
            r.HORA_INI = TimeSpan.FromHours(horaIni);
            r.HORA_FIN = TimeSpan.FromHours(horaFin);
            r.EMAIL_SOLICITANTE = r.EMAIL_PETICIONARIO = solicitante ?? "reglas@grsalas.es";
            r.NOMBRE_SOLICITANTE = "Ana García";
            r.DESCRIPCION = "Prueba de reglas";
            r.TIPO_FRECUENCIA = 'D';
            r.INTERVALO = 1;
            r.REPETICIONES = repeticiones;
            r.CalculaDatos();
            return r;
        }

        /// <summary>
        /// Returns one SQL expression per repetition of a booking, ordered by ID_REPETICION so the
        /// array follows the series. campos is pasted into the SELECT, so callers pass casts or
        /// concatenations.
        /// </summary>
        private static string[] Repeticiones(int idReserva, string campos)
        {
            using (var c = Bd())
                return c.Query<string>("SELECT " + campos + " FROM RESERVA_REPETICION WHERE ID_RESERVA = @idReserva ORDER BY ID_REPETICION", new { idReserva }).ToArray();
        }

        [Fact]
        public void SolapeConOtraReservaDeLaSalaSeRechaza()
        {
            int sala = NuevaSala();
            NuevaReserva(sala, Lunes, 10, 11).Guardar();

            // The three daily repetitions start the day before the saved booking and run
            // 10:30–11:30, so the second one overlaps the saved 10:00–11:00 slot and Guardar
            // throws.
            BusinessException ex = Assert.Throws<BusinessException>(() => NuevaReserva(sala, Lunes.AddDays(-1), 10.5, 11.5, 3).Guardar());
            Assert.Contains("reservada", ex.Message);
            // A slot that starts exactly when the other one ends is accepted, so touching
            // intervals do not count as overlap.
            NuevaReserva(sala, Lunes, 11, 12).Guardar();

            // Only the two accepted bookings have rows for the room, so none of the rejected
            // series' three repetitions was written.
            using (var c = Bd())
                Assert.Equal(new[] { "10:00:00", "11:00:00" }, c.Query<string>("SELECT HORA_INI::text FROM RESERVA_REPETICION WHERE ID_SALA = @sala ORDER BY HORA_INI", new { sala }));
        }

        [Fact]
        public void FinDeSemanaNoReservableSeAvisaYSusFechasNoSeGuardan()
        {
            // A daily series of four starting on a Thursday, in a room not bookable at weekends:
            // the third and fourth dates fall on Saturday and Sunday.
            RESERVA r = NuevaReserva(NuevaSala(finDeSemana: false), new DateTime(2031, 3, 6), 9, 10, 4);
            bool noReservable = false;
            // Sets the ref flag and returns the weekend dates in the current culture's short-date
            // form, joined with ", ".
            string aviso = r.ValidarFinesSemanaNoReservables(ref noReservable).ToString();
            Assert.True(noReservable);
            Assert.Equal(new DateTime(2031, 3, 8).ToShortDateString() + ", " + new DateTime(2031, 3, 9).ToShortDateString(), aviso);

            // Guardar drops the weekend dates, so only the first two days are stored.
            r.Guardar();
            Assert.Equal(new[] { "2031-03-06", "2031-03-07" }, Repeticiones(r.ID_RESERVA, "FECHA::text"));
            // La serie cuenta y termina con las fechas que quedan
            using (var c = Bd())
                Assert.Equal("2 2031-03-07", c.QuerySingle<string>("SELECT REPETICIONES || ' ' || FECHA_FIN::text FROM RESERVA WHERE ID_RESERVA = @id", new { id = r.ID_RESERVA }));
        }

        /// <summary>
        /// Each row gives the frequency letter, start, interval, repetitions, day of month, ordinal
        /// in month, weekdays and expected dates. Daily with interval 2 and three repetitions gives
        /// days 0, 2 and 4 from the start. Monthly day 31 falls back to the last day of February.
        /// ORDEN_MES 2 with TU gives each month's second Tuesday. ORDEN_MES -1 with FR and interval
        /// 2 gives the last Friday of every second month.
        /// </summary>
        [Theory]
        [InlineData('D', "2031-03-03", 2, 3, null, null, "", "2031-03-03 2031-03-05 2031-03-07")]
        [InlineData('S', "2031-03-05", 2, 4, null, null, "MO WE", "2031-03-05 2031-03-10 2031-03-19 2031-03-24")]
        [InlineData('M', "2031-01-20", 1, 3, 31, null, "", "2031-01-31 2031-02-28 2031-03-31")]
        [InlineData('M', "2031-01-01", 1, 3, null, 2, "TU", "2031-01-14 2031-02-11 2031-03-11")]
        [InlineData('M', "2031-01-01", 2, 2, null, -1, "FR", "2031-01-31 2031-03-28")]
        public void CadaFrecuenciaDaSusFechas(char frecuencia, string inicio, int intervalo, int repeticiones, int? diaMes, int? ordenMes, string dias, string esperadas)
        {
            RESERVA r = NuevaReserva(NuevaSala(), DateTime.Parse(inicio), 9, 10);
            r.TIPO_FRECUENCIA = frecuencia;
            r.INTERVALO = intervalo;
            r.REPETICIONES = repeticiones;
            r.DIA_MES = diaMes;
            r.ORDEN_MES = ordenMes;
            r.DIAS_SEMANA_MO = dias.Contains("MO");
            r.DIAS_SEMANA_WE = dias.Contains("WE");
            r.DIAS_SEMANA_TU = dias.Contains("TU");
            r.DIAS_SEMANA_FR = dias.Contains("FR");
            // NuevaReserva already ran CalculaDatos with its defaults; running it again after the
            // series fields change makes the saved repetitions follow them.
            r.CalculaDatos();
            r.Guardar();

            Assert.Equal(esperadas, string.Join(" ", Repeticiones(r.ID_RESERVA, "FECHA::text")));
            // The header's FECHA_INI and FECHA_FIN must equal the first and last generated dates,
            // even when the first date comes later than the requested start.
            using (var c = Bd())
                Assert.Equal(esperadas.Split(' ').First() + " " + esperadas.Split(' ').Last(),
                    c.QuerySingle<string>("SELECT FECHA_INI::text || ' ' || FECHA_FIN::text FROM RESERVA WHERE ID_RESERVA = @id", new { id = r.ID_RESERVA }));
        }

        [Fact]
        public void AceptarYCancelarCambianEstadoYEscribenCorreoAlSolicitante()
        {
            // GUID-based addresses make the responsible's list and the mail-file count below
            // depend only on this test's data.
            string responsable = "resp" + Guid.NewGuid().ToString("N") + "@grsalas.es";
            string solicitante = "sol" + Guid.NewGuid().ToString("N") + "@grsalas.es";
            RESERVA r = NuevaReserva(NuevaSala(responsable: responsable), Lunes, 9, 10, 2, solicitante);
            r.Guardar();
            // Both repetitions are in the responsible's list right after saving; accepting one and
            // cancelling the other empties it.
            Assert.Equal(2, RESERVA.Listar_ReservasSalaResponsable(responsable, "Fecha").Count());

            // Reloads the booking by key, then changes the state of each repetition, fetched by
            // its number.
            RESERVA leida = new RESERVA(r.ID_RESERVA);
            leida.AceptaReserva(leida.ObtenerRepeticion(1));
            leida.CancelaReserva(leida.ObtenerRepeticion(2));

            Assert.Equal(new[] { "A", "C" }, Repeticiones(r.ID_RESERVA, "ESTADO"));
            Assert.Equal(0, RESERVA.Listar_ReservasSalaResponsable(responsable, "Fecha").Count());
            // Outgoing mail is written as .eml files in the Correo folder next to the test
            // binaries; two of them mention the requester.
            string carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Correo");
            Assert.Equal(2, Directory.GetFiles(carpeta, "*.eml").Count(f => File.ReadAllText(f).Contains(solicitante)));
        }

        [Fact]
        public void LlevarLaReservaOUnaRepeticionAUnaSalaConAprobacionLaDejaPendienteYAvisaAlResponsable()
        {
            string responsable = "resp" + Guid.NewGuid().ToString("N") + "@grsalas.es";
            int conAprobacion = NuevaSala(responsable: responsable);
            // The series is first saved in a room with no responsible, so both repetitions start
            // out as accepted ("A").
            RESERVA r = NuevaReserva(NuevaSala(), Lunes, 9, 10, 2);
            r.Guardar();

            // Con solo el ID_SALA de la nueva sala, sin la sala cargada
            RESERVA_REPETICION rep = RESERVA.ObtenerRepeticion(r.ID_RESERVA, 2);
            rep.SALA = null;
            rep.ID_SALA = conAprobacion;
            rep.RESERVA.GuardarRepeticion(rep);
            // Only the moved repetition becomes pending ("P"); the first one keeps its state.
            Assert.Equal(new[] { "A", "P" }, Repeticiones(r.ID_RESERVA, "ESTADO"));

            // Moving the whole booking clears SALA on the header and on every repetition, so each
            // one is reassigned through ID_SALA alone.
            RESERVA leida = new RESERVA(r.ID_RESERVA);
            leida.SALA = null;
            leida.ID_SALA = conAprobacion;
            foreach (RESERVA_REPETICION x in leida.RESERVA_REPETICION)
            {
                x.SALA = null;
                x.ID_SALA = conAprobacion;
            }
            leida.Guardar();
            Assert.Equal(new[] { "P", "P" }, Repeticiones(r.ID_RESERVA, "ESTADO"));
            string carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Correo");
            // Across both moves, two mail files mention the responsible.
            Assert.Equal(2, Directory.GetFiles(carpeta, "*.eml").Count(f => File.ReadAllText(f).Contains(responsable)));
        }

        [Fact]
        public void RepeticionModificadaAparteNoCambiaElRestoDeLaSerie()
        {
            RESERVA r = NuevaReserva(NuevaSala(), Lunes, 9, 10, 3);
            r.Guardar();

            // Loads a single repetition by booking key and number; its RESERVA back-reference is
            // then used to save it.
            RESERVA_REPETICION rep = RESERVA.ObtenerRepeticion(r.ID_RESERVA, 2);
            rep.HORA_INI = TimeSpan.FromHours(12);
            rep.HORA_FIN = TimeSpan.FromHours(13);
            rep.RESERVA.GuardarRepeticion(rep);

            // Only repetition 2 changes its time; repetitions 1 and 3 keep 09:00, and all three
            // stay accepted.
            Assert.Equal(new[] { "09:00:00 A", "12:00:00 A", "09:00:00 A" }, Repeticiones(r.ID_RESERVA, "HORA_INI::text || ' ' || ESTADO"));
            // A repetition number beyond the three in the series returns null.
            Assert.Null(RESERVA.ObtenerRepeticion(r.ID_RESERVA, 9));
        }

        [Fact]
        public void SalasDisponiblesMuestranLasHorasOcupadasSalvoLasDeLaReservaEditada()
        {
            int sala = NuevaSala();
            RESERVA r = NuevaReserva(sala, Lunes, 10, 11.5);
            r.Guardar();

            // The room is matched by its key as a string in Codigo; its saved 10:00–11:30 slot is
            // listed as busy.
            SALA.RETURN_SALAS_RESERVA libre = SALA.ListarSalasDisponibles(edificio.Value, Lunes, 0, 0, null, null).Single(s => s.Codigo == sala.ToString());
            Assert.Equal("10:00-11:30", string.Join(",", libre.Horas.Select(h => h.Hora_Ini + "-" + h.Hora_Fin)));
            // Passing the booking's own key leaves its hours out, so a booking being edited does
            // not block its own slot.
            Assert.Empty(SALA.ListarSalasDisponibles(edificio.Value, Lunes, r.ID_RESERVA, 0, null, null).Single(s => s.Codigo == sala.ToString()).Horas);

            // The two-argument overload yields rows typed as FILA_DISPONIBLE, with hours and
            // minutes in separate numeric fields; minutes are not zero-padded, hence "10:0".
            SALA.FILA_DISPONIBLE fila = SALA.ListarSalasDisponibles(edificio.Value, Lunes).Cast<SALA.FILA_DISPONIBLE>().Single(f => f.ID_SALA == sala);
            Assert.Equal("10:0-11:30", fila.HORA_INI + ":" + fila.MIN_INI + "-" + fila.HORA_FIN + ":" + fila.MIN_FIN);
        }
    }
}
