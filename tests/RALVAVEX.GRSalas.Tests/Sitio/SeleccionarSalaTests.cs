using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using Npgsql;
using RALVAVEX.GRSalas.BC;
using Xunit;

namespace RALVAVEX.GRSalas.Tests
{
    /// <summary>
    /// Selección de sala y horas (SeleccionarSala.aspx), ventana emergente de Reserva.aspx.
    /// </summary>
    [Collection("Sitio")]
    public class SeleccionarSalaTests
    {
        /// <summary>
        /// One fixed day is used both for the reservations and for the date typed into the popup
        /// (dd/MM/yyyy).
        /// </summary>
        private static readonly DateTime Fecha = new DateTime(2031, 4, 8);

        [Fact]
        public void LaSalaElegidaConSusHorasPasaALaReservaYLasHorasOcupadasSeVen()
        {
            // Un edificio de España con una sala reservada de 10:00 a 11:00 por un solicitante propio y otra de 12:10 a 12:20.
            string sufijo = Guid.NewGuid().ToString("N").Substring(0, 8), solicitante = "Solicitante " + sufijo;
            int idEdificio, idSala, idSala2;
            using (var c = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["conex"].ConnectionString))
            {
                // The building and rooms are inserted by SQL, and RETURNING gives their ids.
                idEdificio = c.ExecuteScalar<int>("INSERT INTO EDIFICIO (DESC_EDIFICIO, ID_PAIS, ID_TIME_ZONE) VALUES (@d, 34, 1) RETURNING ID_EDIFICIO", new { d = "Edificio " + sufijo });
                idSala = c.ExecuteScalar<int>("INSERT INTO SALA (ID_EDIFICIO, DESC_SALA, TIPO_SALA) VALUES (@idEdificio, @d, 'N') RETURNING ID_SALA", new { idEdificio, d = "Sala " + sufijo });
                idSala2 = c.ExecuteScalar<int>("INSERT INTO SALA (ID_EDIFICIO, DESC_SALA, TIPO_SALA) VALUES (@idEdificio, @d, 'N') RETURNING ID_SALA", new { idEdificio, d = "Sala " + sufijo + "b" });
            }
            // The first reservation covers two half-hour slots (10:00/10:30 and 10:30/11:00). The
            // second, 12:10 to 12:20, lies inside the single slot 12:00/12:30.
            foreach (var ocupa in new[] { Tuple.Create(idSala, new TimeSpan(10, 0, 0), new TimeSpan(11, 0, 0)), Tuple.Create(idSala2, new TimeSpan(12, 10, 0), new TimeSpan(12, 20, 0)) })
            {
                RESERVA r = new RESERVA { SALA = new SALA(ocupa.Item1), FECHA_INI = Fecha, FECHA_FIN = Fecha, HORA_INI = ocupa.Item2, HORA_FIN = ocupa.Item3,
                    EMAIL_SOLICITANTE = "ana.garcia@grsalas.es", EMAIL_PETICIONARIO = "ana.garcia@grsalas.es", NOMBRE_SOLICITANTE = solicitante,
                    DESCRIPCION = "Ocupa la sala", TIPO_FRECUENCIA = 'D', INTERVALO = 1, REPETICIONES = 1 };
                r.CalculaDatos();
                r.Guardar();
            }

            // Reserva nueva: se abre la ventana de selección de sala.
            Navegador n = Navegador.Conectado();
            n.Get("Reserva.aspx");
            // The ImageButton's full name is read from the HTML and posted with .x/.y coordinates,
            // since CamposFormulario skips image inputs.
            string boton = Regex.Match(n.Html, "name=\"([^\"]*imgSeleccionarSala)\"").Groups[1].Value;
            n.Post(new Dictionary<string, string> { { boton + ".x", "1" }, { boton + ".y", "1" } });
            Assert.Contains("AbrirEmergente('SeleccionarSala.aspx'", n.Html);

            // País, edificio y fecha: la sala sale con sus horas ocupadas y su solicitante.
            Navegador emergente = n.Emergente("SeleccionarSala.aspx");
            // The country goes first, because the building list is filled from it. The building
            // and date follow in one postback.
            emergente.PostBack("cboPais", "", new Dictionary<string, string> { { "cboPais", "34" } });
            emergente.PostBack("cboEdificio", "", new Dictionary<string, string> { { "cboEdificio", idEdificio.ToString() }, { "dpFechaInicio$TextBoxResultado", Fecha.ToString("dd/MM/yyyy") } });
            // The rooms are listed in creation order.
            Assert.Equal(new[] { idSala.ToString(), idSala2.ToString() }, BuscarUsuarioGesusuTests.Valores(emergente.Html, "txtIdSala\\$textBoxResultado"));
            // Color y título de la celda de una franja en la fila de una sala (una reserva en cada una): lo que sigue a su txtIdSala.
            Func<Navegador, int, string, string> celda = (ventana, sala, franja) => Regex.Matches(Regex.Match(ventana.Html, "value=\"" + sala + "\" name=\"[^\"]*\\$txtIdSala\\$textBoxResultado\"(.*?)(\\$txtIdSala\\$|$)",
                RegexOptions.Singleline).Groups[1].Value, "<span id=\"[^\"]*_lbl\" title=\"([^\"]*)\" style=\"[^\"]*background-color:(\\w+)").Cast<Match>()
                .Where(m => m.Groups[1].Value.Contains(franja)).Select(m => m.Groups[2].Value + " " + m.Groups[1].Value).Single();
            // An occupied slot's title carries the requester and then the slot in brackets. A free
            // slot's title is just the slot.
            Assert.Matches("^IndianRed .*" + solicitante + "\\(10:00/10:30\\)$", celda(emergente, idSala, "10:00/10:30"));
            Assert.Matches("^IndianRed .*" + solicitante + "\\(10:30/11:00\\)$", celda(emergente, idSala, "10:30/11:00"));
            Assert.Equal("LightGreen 11:00/11:30", celda(emergente, idSala, "11:00/11:30"));
            // La reserva que empieza y acaba dentro de una franja la ocupa
            Assert.Matches("^IndianRed .*" + solicitante + "\\(12:00/12:30\\)$", celda(emergente, idSala2, "12:00/12:30"));
            // También en la versión de pruebas de la ventana (SeleccionarSalaPrueba.aspx), abierta de la misma manera
            n.Post(new Dictionary<string, string> { { boton + ".x", "1" }, { boton + ".y", "1" } });
            // The button is posted again so the test page opens the same way. It shows plain
            // Red/Green, and its titles carry only the slot.
            Navegador prueba = n.Emergente("SeleccionarSalaPrueba.aspx");
            prueba.PostBack("cboPais", "", new Dictionary<string, string> { { "cboPais", "34" } });
            prueba.PostBack("cboEdificio", "", new Dictionary<string, string> { { "cboEdificio", idEdificio.ToString() }, { "dpFechaInicio$TextBoxResultado", Fecha.ToString("dd/MM/yyyy") } });
            Assert.Equal("Red 12:00/12:30", celda(prueba, idSala2, "12:00/12:30"));
            Assert.Equal("Green 12:30/13:00", celda(prueba, idSala2, "12:30/13:00"));

            // Sala y horas elegidas: la ventana avisa a Reserva.aspx y se cierra.
            string seleccionar = Regex.Match(emergente.Html, "__doPostBack\\(&#39;([^&]*btnSeleccionar)&#39;").Groups[1].Value;
            // Regex.Match takes the first btnSeleccionar, the one in idSala's row, which is why
            // cboSala reads idSala afterwards.
            emergente.PostBack(seleccionar, "", new Dictionary<string, string> { { "txtHoraInicio$TextBoxResultado", "12:00" }, { "txtHoraFin$TextBoxResultado", "13:30" } });
            Assert.Matches(@"window\.parent\.Actualizar\(\);\s*window\.parent\.\$\.modal\.close\(\);", emergente.Html);

            // Reserva.aspx (Actualizar → ActualizarDatos) muestra la sala, la fecha y las horas de la reserva en sesión.
            n.Evento("ActualizarDatos");
            Dictionary<string, string> campos = n.CamposFormulario();
            // Single fails if two fields end with the same name.
            Func<string, string> campo = nombre => campos.Single(k => k.Key.EndsWith(nombre)).Value;
            Assert.Equal(idSala.ToString(), campo("cboSala"));
            Assert.Equal(idEdificio.ToString(), campo("cboEdificio"));
            Assert.Equal(Fecha.ToString("dd/MM/yyyy"), campo("dpFechaInicio$TextBoxResultado"));
            Assert.Equal("12:00 13:30", campo("txtHoraInicio$TextBoxResultado") + " " + campo("txtHoraFin$TextBoxResultado"));
        }
    }
}
