using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using RALVAVEX.GRSalas.BC.DAC;

namespace RALVAVEX.GRSalas.BC
{
    /// <summary>
    /// Disponibilidad de las salas de un edificio en un día.
    /// </summary>
    public partial class SALA
    {
        /// <summary>
        /// Sala disponible con sus horas ocupadas.
        /// </summary>
        public class RETURN_SALAS_RESERVA
        {
            public string Codigo { get; set; }
            public string Descripcion { get; set; }
            public List<RETURN_HORAS> Horas { get; set; }
        }

        /// <summary>
        /// Intervalo ocupado de una sala ("HH:mm") y quién lo solicitó.
        /// </summary>
        public class RETURN_HORAS
        {
            public string Hora_Ini { get; set; }
            public string Hora_Fin { get; set; }
            public string Solicitante { get; set; }
        }

        #region "Métodos"

        /// <summary>
        /// Salas reservables del edificio, una fila por intervalo ocupado ese día (horas y minutos vacíos si está libre).
        /// </summary>
        public static IQueryable ListarSalasDisponibles(int idEdificio, DateTime fecha)
        {
            return new ResultadoBusqueda<FILA_DISPONIBLE>(ListarOcupacion(idEdificio, fecha, 0, 0, null, null).Select(o => new FILA_DISPONIBLE
            {
                ID_SALA = o.ID_SALA,
                DESC_SALA = o.DESC_SALA,
                HORA_INI = o.HORA_INI.HasValue ? o.HORA_INI.Value.Hours.ToString() : "",
                MIN_INI = o.HORA_INI.HasValue ? o.HORA_INI.Value.Minutes.ToString() : "",
                HORA_FIN = o.HORA_FIN.HasValue ? o.HORA_FIN.Value.Hours.ToString() : "",
                MIN_FIN = o.HORA_FIN.HasValue ? o.HORA_FIN.Value.Minutes.ToString() : "",
                SOLICITANTE = o.SOLICITANTE ?? ""
            }));
        }

        /// <summary>
        /// Salas reservables del edificio con sus horas ocupadas ese día, sin contar la reserva que se edita
        /// (todas sus repeticiones, o solo idRepeticion si no es 0).
        /// </summary>
        public static List<RETURN_SALAS_RESERVA> ListarSalasDisponibles(int idEdificio, DateTime fecha, int idReserva, int idRepeticion, bool? videoconferencia, bool? audiovisual)
        {
            return ListarOcupacion(idEdificio, fecha, idReserva, idRepeticion, videoconferencia, audiovisual)
                .GroupBy(o => new { o.ID_SALA, o.DESC_SALA })
                .Select(g => new RETURN_SALAS_RESERVA
                {
                    Codigo = g.Key.ID_SALA.ToString(),
                    Descripcion = g.Key.DESC_SALA,
                    Horas = g.Where(o => o.HORA_INI.HasValue).Select(o => new RETURN_HORAS
                    {
                        Hora_Ini = o.HORA_INI.Value.ToString("hh\\:mm"),
                        Hora_Fin = o.HORA_FIN.Value.ToString("hh\\:mm"),
                        Solicitante = o.SOLICITANTE ?? ""
                    }).ToList()
                }).ToList();
        }

        #endregion

        /// <summary>
        /// Salas reservables y no dadas de baja del edificio, cada una con sus repeticiones no canceladas del día (o una fila sin horas).
        /// </summary>
        private static List<OCUPACION_SALA> ListarOcupacion(int idEdificio, DateTime fecha, int idReserva, int idRepeticion, bool? videoconferencia, bool? audiovisual)
        {
            using (IDbConnection cn = Datos.Conexion())
            {
                return cn.Query<OCUPACION_SALA>("SELECT s.ID_SALA, s.DESC_SALA, rr.HORA_INI, rr.HORA_FIN, " +
                    "COALESCE(NULLIF(r.NOMBRE_SOLICITANTE, ''), r.EMAIL_SOLICITANTE) AS SOLICITANTE FROM SALA s " +
                    "LEFT JOIN RESERVA_REPETICION rr ON rr.ID_SALA = s.ID_SALA AND rr.FECHA = @fecha AND rr.ESTADO <> 'C' " +
                    "AND NOT (rr.ID_RESERVA = @idReserva AND (@idRepeticion = 0 OR rr.ID_REPETICION = @idRepeticion)) " +
                    "LEFT JOIN RESERVA r ON r.ID_RESERVA = rr.ID_RESERVA " +
                    "WHERE s.ID_EDIFICIO = @idEdificio AND s.RESERVABLE AND NOT s.BAJA " +
                    "AND (CAST(@videoconferencia AS BOOLEAN) IS NULL OR s.VIDEOCONFERENCIA = @videoconferencia) " +
                    "AND (CAST(@audiovisual AS BOOLEAN) IS NULL OR s.AUDIOVISUAL = @audiovisual) " +
                    "ORDER BY s.DESC_SALA, s.ID_SALA, rr.HORA_INI",
                    new { idEdificio, fecha = fecha.Date, idReserva, idRepeticion, videoconferencia, audiovisual }).ToList();
            }
        }

        /// <summary>
        /// Sala con una repetición que la ocupa ese día (horas nulas si está libre).
        /// </summary>
        private class OCUPACION_SALA
        {
            public int ID_SALA { get; set; }
            public string DESC_SALA { get; set; }
            public TimeSpan? HORA_INI { get; set; }
            public TimeSpan? HORA_FIN { get; set; }
            public string SOLICITANTE { get; set; }
        }

        /// <summary>
        /// Fila de la rejilla de SeleccionarSala: una sala y un intervalo ocupado (horas y minutos como texto, vacíos si está libre).
        /// </summary>
        public class FILA_DISPONIBLE
        {
            public int ID_SALA { get; set; }
            public string DESC_SALA { get; set; }
            public string HORA_INI { get; set; }
            public string MIN_INI { get; set; }
            public string HORA_FIN { get; set; }
            public string MIN_FIN { get; set; }
            public string SOLICITANTE { get; set; }
        }
    }
}
