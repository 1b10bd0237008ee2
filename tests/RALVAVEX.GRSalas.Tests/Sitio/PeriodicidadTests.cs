using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RALVAVEX.GRSalas.BC;
using Xunit;

namespace RALVAVEX.GRSalas.Tests
{
    /// <summary>
    /// Shares the "Sitio" collection, so these tests never run alongside other page tests.
    /// </summary>
    [Collection("Sitio")]
    public class PeriodicidadTests
    {
        /// <summary>
        /// Navegador en la ventana de periodicidad de una reserva nueva (lunes 03/03/2031, 10:00-11:00) en una sala propia
        /// (no reservable en fin de semana), con la página de la reserva que la abrió.
        /// </summary>
        private class Ventana
        {
            public Navegador Reserva, N;
            public string Email;
        }

        /// <summary>
        /// Each window gets a new user and a new room, with preferences pointing at that room, so
        /// the reservation page starts on it and no test sees another's bookings.
        /// </summary>
        private static Ventana Abrir()
        {
            var v = new Ventana { Email = DatosPrueba.NuevoUsuario() };
            SALA sala = DatosPrueba.NuevaSala();
            new PREFERENCIAS { EMAIL_USUARIO = v.Email, ID_EDIFICIO = sala.ID_EDIFICIO, ID_SALA = sala.ID_SALA }.Guardar();
            v.Reserva = Navegador.Conectado(v.Email);
            v.Reserva.Get("Reserva.aspx");
            v.Reserva.Post(new Dictionary<string, string> { { "dpFechaInicio$TextBoxResultado", "03/03/2031" }, { "txtHoraInicio$TextBoxResultado", "10:00" },
                { "txtHoraFin$TextBoxResultado", "11:00" }, { "txtDescripcion$textBoxResultado", "Periodicidad " + v.Email },
                { "ctl00$Contenido$imgAgregarPeriodicidad", "Periodicidad" } });
            // The periodicity button answers with a script that opens the popup; the test checks
            // that URL and then opens the same URL itself.
            Assert.Contains("AbrirEmergente('Periodicidad.aspx?TextoMensaje=error'", v.Reserva.Html);
            v.N = v.Reserva.Emergente("Periodicidad.aspx?TextoMensaje=error");
            return v;
        }

        /// <summary>
        /// Elige la frecuencia (postback), recalcula con los campos indicados (CalcularDatos) desde el comienzo indicado y guarda con la barra.
        /// </summary>
        private static void Guardar(Ventana v, string frecuencia, Dictionary<string, string> campos, string inicio = "03/03/2031")
        {
            // The frequency goes first because its postback redraws the panel, and fields posted
            // before it would be replaced.
            v.N.PostBack("cboFrecuencia", "", new Dictionary<string, string> { { "cboFrecuencia", frecuencia } });
            // El cambio de frecuencia puede mover el comienzo a la primera fecha del patrón por defecto: se vuelve a poner
            campos["dpFechaInicio$TextBoxResultado"] = inicio;
            // All pattern fields go in this one event, so the saved series is computed from
            // exactly these values.
            v.N.Evento("calcularDatos", "", campos);
            v.N.PostBack("ToolbarEdicion$LinkGuardar");
        }

        /// <summary>
        /// Vuelve a la página de la reserva como lo hace window.parent.ActualizarDatos(), la guarda y devuelve sus fechas de la base de datos.
        /// </summary>
        private static string[] GuardarReserva(Ventana v)
        {
            v.Reserva.Evento("ActualizarDatosPeriodicidad");
            v.Reserva.PostBack("ToolbarEdicion$LinkGuardar");
            // Dates are formatted with the invariant culture so they compare with the literal
            // strings in the asserts. The user is new, so the list holds only this reservation's
            // dates.
            return RESERVA.Listar_MisReservas(v.Email, "Fecha").Cast<RESERVA.FILA_LISTADO>()
                .Select(f => f.FECHA.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)).ToArray();
        }

        [Fact]
        public void DiariaCadaDosDiasTresVeces()
        {
            Ventana v = Abrir();
            // Starting Monday 03/03 every 2 days, 3 times: 03, 05 and 07/03.
            Guardar(v, "D", new Dictionary<string, string> { { "txtIntervaloDias$txtNumero", "2" }, { "txtNumeroRepeticiones$txtNumero", "3" } });
            Assert.Contains("window.parent.ActualizarDatos()", v.N.Html);
            Assert.Equal(new[] { "03/03/2031", "05/03/2031", "07/03/2031" }, GuardarReserva(v));
        }

        [Fact]
        public void SemanalLunesYMiercolesCuatroVeces()
        {
            Ventana v = Abrir();
            // Four means four occurrences, not four weeks: Monday 03, Wednesday 05, Monday 10,
            // Wednesday 12.
            Guardar(v, "S", new Dictionary<string, string> { { "txtIntervaloSemanas$txtNumero", "1" }, { "chkLunes", "on" }, { "chkMiercoles", "on" },
                { "txtNumeroRepeticiones$txtNumero", "4" } });
            Assert.Equal(new[] { "03/03/2031", "05/03/2031", "10/03/2031", "12/03/2031" }, GuardarReserva(v));
        }

        /// <summary>
        /// El día del mes, tres veces; en los meses más cortos que ese día, su último día.
        /// </summary>
        [Theory]
        [InlineData("7", "03/03/2031", "07/03/2031 07/04/2031 07/05/2031")]
        [InlineData("31", "03/02/2031", "28/02/2031 31/03/2031 30/04/2031")]
        public void MensualElDiaTresVeces(string dia, string inicio, string esperadas)
        {
            Ventana v = Abrir();
            Guardar(v, "M", new Dictionary<string, string> { { "Mensual", "rdbMensualOpcion1" }, { "txtDiaMes$txtNumero", dia },
                { "txtIntervaloMesesElDia$txtNumero", "1" }, { "txtNumeroRepeticiones$txtNumero", "3" } }, inicio);
            Assert.Equal(esperadas.Split(' '), GuardarReserva(v));
        }

        /// <summary>
        /// El segundo martes, dos veces, desde un comienzo anterior al primer martes del mes o entre el primero y el segundo.
        /// </summary>
        [Theory]
        [InlineData("03/03/2031")]
        [InlineData("05/03/2031")]
        public void MensualElSegundoMartesDosVeces(string inicio)
        {
            // In March 2031 the first Tuesday is 04/03, so a start of 03/03 or 05/03 must both
            // give 11/03, then 08/04.
            Ventana v = Abrir();
            Guardar(v, "M", new Dictionary<string, string> { { "Mensual", "rdbMensualOpcion2" }, { "cboOrdenMes", "2" }, { "cboDiasSemana", "2" },
                { "txtInteravaloMeses$txtNumero", "1" }, { "txtNumeroRepeticiones$txtNumero", "2" } }, inicio);
            Assert.Equal(new[] { "11/03/2031", "08/04/2031" }, GuardarReserva(v));
        }

        [Fact]
        public void SalirSinGuardarDejaLaReservaEnSuFecha()
        {
            Ventana v = Abrir();
            // Leaving without saving must not refresh the parent, so the reservation keeps its
            // single date.
            v.N.PostBack("ToolbarEdicion$LinkSalir");
            Assert.Contains("window.parent.$.modal.close()", v.N.Html);
            Assert.DoesNotContain("ActualizarDatos()", v.N.Html);
            Assert.Equal(new[] { "03/03/2031" }, GuardarReserva(v));
        }

        [Fact]
        public void SoloSabadosEnSalaSinFinDeSemanaAvisaYNoCierra()
        {
            Ventana v = Abrir();
            // Only Saturday is checked, and the room from Abrir does not allow weekends, so the
            // window asks for confirmation instead of closing.
            Guardar(v, "S", new Dictionary<string, string> { { "chkSabado", "on" }, { "txtNumeroRepeticiones$txtNumero", "2" } });
            Assert.Contains("confirm('La sala no se puede reservar en fin de semana", v.N.Html);
            Assert.DoesNotContain("window.parent.ActualizarDatos()", v.N.Html);
        }
    }
}
