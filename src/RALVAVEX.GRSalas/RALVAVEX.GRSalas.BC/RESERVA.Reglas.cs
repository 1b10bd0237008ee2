using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Linq.Dynamic;
using System.Text;
using Dapper;
using Ralsara.ExceptionManagement;
using RALVAVEX.GRSalas.BC.DAC;
using RALVAVEX.GRSalas.BC.GEST;

namespace RALVAVEX.GRSalas.BC
{
    /// <summary>
    /// Reglas de negocio de la reserva: validación, repeticiones, estados y listados de la página principal.
    /// </summary>
    public partial class RESERVA
    {
        #region "Métodos"

        /// <summary>
        /// Valida la reserva (sala, fecha, horas y solapes con otras reservas de la sala en cada repetición).
        /// </summary>
        /// <param name="guardar">true al guardar: quita antes las repeticiones en fin de semana si la sala no es reservable
        /// en fin de semana (el usuario ya lo ha aceptado; REPETICIONES y FECHA_FIN pasan a ser las de las que quedan) y deja
        /// las no canceladas pendientes si la sala requiere aprobación, o aceptadas si no</param>
        public bool Validar(bool guardar)
        {
            // Con solo ID_SALA, se carga la sala (fin de semana, aprobación y avisos dependen de ella)
            if (SALA == null && ID_SALA > 0)
                SALA = new SALA(ID_SALA);
            StringBuilder errores = ValidarCampos(ID_SALA, FECHA_INI, HORA_INI, HORA_FIN);
            if (errores.Length == 0)
            {
                bool finSemanaNoReservable = false;
                // Only the flag is used here; the list of dates it returns is ignored.
                ValidarFinesSemanaNoReservables(ref finSemanaNoReservable);
                if (guardar && finSemanaNoReservable)
                {
                    // Copied with ToList first because the set cannot be modified while it is
                    // being enumerated.
                    foreach (RESERVA_REPETICION rep in RESERVA_REPETICION.Where(r => EsFinSemana(r.FECHA)).ToList())
                        RESERVA_REPETICION.Remove(rep);
                    // If every repetition falls on a weekend, none remains and the booking is
                    // rejected.
                    if (RESERVA_REPETICION.Count == 0)
                        errores.Append(Li("La sala no se puede reservar en fin de semana."));
                    else
                    {
                        // Keeps REPETICIONES and FECHA_FIN consistent with the repetitions that
                        // remain.
                        REPETICIONES = RESERVA_REPETICION.Count;
                        FECHA_FIN = RESERVA_REPETICION.Max(r => r.FECHA);
                    }
                }
                // 0 excludes all of this reservation's stored rows, since saving replaces them.
                // Without guardar, weekend repetitions are still checked here.
                errores.Append(ValidarSolapes(RESERVA_REPETICION.ToList(), 0));
            }
            // Each message is an <LI> item; the <UL> wrapper makes the exception text an HTML
            // list.
            if (errores.Length > 0)
                throw new BusinessException("<UL>" + errores + "</UL>");
            // States change only after validation passes. Cancelled repetitions stay cancelled.
            if (guardar)
                foreach (RESERVA_REPETICION rep in RESERVA_REPETICION.Where(r => r.ESTADO != 'C'))
                    rep.ESTADO = RequiereAprobacion(SALA) ? 'P' : 'A';
            return true;
        }

        /// <summary>
        /// Fechas de fin de semana de las repeticiones cuando la sala no es reservable en fin de semana.
        /// </summary>
        /// <param name="finSemanaNoReservable">devuelve si la sala no es reservable en fin de semana</param>
        public StringBuilder ValidarFinesSemanaNoReservables(ref bool finSemanaNoReservable)
        {
            // Weekends only count as not bookable when a room with a positive ID is loaded.
            // Without one, the flag is false and no dates are listed.
            finSemanaNoReservable = SALA != null && SALA.ID_SALA > 0 && !SALA.RESERVABLE_FIN_DE_SEMANA;
            return FechasFinSemana(finSemanaNoReservable, RESERVA_REPETICION);
        }

        /// <summary>
        /// Fecha de fin de semana de una repetición cuando su sala no es reservable en fin de semana.
        /// </summary>
        public static StringBuilder ValidarFinesSemanaNoReservables(ref bool finSemanaNoReservable, RESERVA_REPETICION repeticion)
        {
            finSemanaNoReservable = repeticion.SALA != null && repeticion.SALA.ID_SALA > 0 && !repeticion.SALA.RESERVABLE_FIN_DE_SEMANA;
            return FechasFinSemana(finSemanaNoReservable, new[] { repeticion });
        }

        /// <summary>
        /// Recalcula las repeticiones, FECHA_INI y FECHA_FIN según la periodicidad: TIPO_FRECUENCIA 'D' (cada INTERVALO días),
        /// 'S' (cada INTERVALO semanas los DIAS_SEMANA_xx), 'M' (cada INTERVALO meses el DIA_MES, o el ORDEN_MES-ésimo
        /// (-1 = último) día de la semana marcado); REPETICIONES veces o hasta FECHA_FIN. Sin frecuencia, una sola.
        /// </summary>
        public void CalculaDatos()
        {
            List<DateTime> fechas = CalcularFechas();
            // Clear discards the current repetitions together with their states, resources,
            // attendees and cancellations. Each one is rebuilt as pending.
            RESERVA_REPETICION.Clear();
            foreach (DateTime fecha in fechas)
            {
                RESERVA_REPETICION rep = new RESERVA_REPETICION();
                rep.FECHA = fecha;
                rep.HORA_INI = HORA_INI;
                rep.HORA_FIN = HORA_FIN;
                rep.ID_RESERVA = ID_RESERVA;
                // Count is read before Add, so IDs run 1..n in date order.
                rep.ID_REPETICION = RESERVA_REPETICION.Count + 1;
                rep.ESTADO = 'P';
                // Assigning SALA also sets ID_SALA through its setter; without a loaded room, only
                // the ID is copied.
                if (SALA != null)
                    rep.SALA = SALA;
                else
                    rep.ID_SALA = ID_SALA;
                RESERVA_REPETICION.Add(rep);
            }
            // CalcularFechas always returns at least one date, so First and Last do not throw.
            FECHA_INI = fechas.First();
            FECHA_FIN = fechas.Last();
            REPETICIONES = fechas.Count;
        }

        /// <summary>
        /// Acepta una repetición y avisa al solicitante.
        /// </summary>
        public void AceptaReserva(RESERVA_REPETICION repeticion)
        {
            CambiarEstado(repeticion, 'A', "aceptada");
        }

        /// <summary>
        /// Cancela una repetición y avisa al solicitante.
        /// </summary>
        public void CancelaReserva(RESERVA_REPETICION repeticion)
        {
            CambiarEstado(repeticion, 'C', "cancelada");
        }

        /// <summary>
        /// Repetición de esta reserva (null si no existe).
        /// </summary>
        public RESERVA_REPETICION ObtenerRepeticion(int idRepeticion)
        {
            RESERVA_REPETICION rep = RESERVA_REPETICION.FirstOrDefault(r => r.ID_REPETICION == idRepeticion);
            // The back-reference is set only when missing, so one already assigned is kept.
            if (rep != null && rep.RESERVA == null)
                rep.RESERVA = this;
            return rep;
        }

        /// <summary>
        /// Repetición de una reserva, con su RESERVA cargada (null si no existe).
        /// </summary>
        public static RESERVA_REPETICION ObtenerRepeticion(int idReserva, int idRepeticion)
        {
            // Loads the whole reservation on every call. If it does not exist, its set is empty
            // and the result is null.
            return new RESERVA(idReserva).ObtenerRepeticion(idRepeticion);
        }

        /// <summary>
        /// Recurso pedido para una repetición de esta reserva (null si no existe).
        /// </summary>
        public RESERVA_REPETICION_TIPO_RECURSO ObtenerRepeticionTipoRecurso(int idRepeticion, int idTipoRecurso)
        {
            RESERVA_REPETICION rep = ObtenerRepeticion(idRepeticion);
            return rep == null ? null : rep.RESERVA_REPETICION_TIPO_RECURSO.FirstOrDefault(t => t.ID_TIPO_RECURSO == idTipoRecurso);
        }

        /// <summary>
        /// Marca el recurso pedido como gestionado y lo guarda.
        /// </summary>
        public void GestionaRecurso(RESERVA_REPETICION_TIPO_RECURSO recurso)
        {
            recurso.GESTIONADO = true;
            using (IDbConnection cn = Datos.Conexion())
            {
                // Only this row's flag is written. The notice then goes to the requester and the
                // petitioner.
                cn.Execute("UPDATE RESERVA_REPETICION_TIPO_RECURSO SET GESTIONADO = TRUE WHERE ID_RESERVA = @ID_RESERVA AND ID_REPETICION = @ID_REPETICION AND ID_TIPO_RECURSO = @ID_TIPO_RECURSO",
                    new { ID_RESERVA, recurso.ID_REPETICION, recurso.ID_TIPO_RECURSO });
            }
            AvisarSolicitante("GRSalas: recurso gestionado", string.Format("El recurso pedido para su reserva \"{0}\" ya está gestionado.", DESCRIPCION));
        }

        /// <summary>
        /// Guarda una repetición modificada aparte de su serie (fecha, horas, sala, recursos y asistentes); la serie no cambia.
        /// </summary>
        public void GuardarRepeticion(RESERVA_REPETICION repeticion)
        {
            // Con solo ID_SALA, se carga la sala (fin de semana, aprobación y aviso dependen de ella)
            if (repeticion.SALA == null && repeticion.ID_SALA > 0)
                repeticion.SALA = new SALA(repeticion.ID_SALA);
            StringBuilder errores = ValidarCampos(repeticion.ID_SALA, repeticion.FECHA, repeticion.HORA_INI, repeticion.HORA_FIN);
            if (errores.Length == 0)
            {
                bool finSemanaNoReservable = false;
                // Unlike Validar(true), which drops weekend repetitions, a single repetition on a
                // weekend is an error here.
                if (ValidarFinesSemanaNoReservables(ref finSemanaNoReservable, repeticion).Length > 0)
                    errores.Append(Li("La sala no se puede reservar en fin de semana."));
                // Only this repetition's own row is excluded, so other repetitions of the same
                // series count as overlaps.
                errores.Append(ValidarSolapes(new List<RESERVA_REPETICION> { repeticion }, repeticion.ID_REPETICION));
            }
            if (errores.Length > 0)
                throw new BusinessException("<UL>" + errores + "</UL>");
            // Cancelled stays cancelled; otherwise the state follows this repetition's room.
            if (repeticion.ESTADO != 'C')
                repeticion.ESTADO = RequiereAprobacion(repeticion.SALA) ? 'P' : 'A';

            // Se sustituye la fila de la repetición (sus recursos y asistentes se borran en cascada y se insertan de nuevo)
            using (IDbConnection cn = Datos.Conexion())
            using (IDbTransaction tr = cn.BeginTransaction())
            {
                // The delete and reinsert run inside the transaction; without Commit, disposing it
                // rolls the work back.
                cn.Execute("DELETE FROM RESERVA_REPETICION WHERE ID_RESERVA = @ID_RESERVA AND ID_REPETICION = @ID_REPETICION",
                    new { ID_RESERVA, repeticion.ID_REPETICION }, tr);
                // Forced to this series so that the inserted children get the same ID_RESERVA.
                repeticion.ID_RESERVA = ID_RESERVA;
                InsertarRepeticion(cn, repeticion);
                tr.Commit();
            }
            // The approval notice is sent only after the commit.
            if (repeticion.ESTADO == 'P')
                AvisarAprobacion(repeticion.SALA, repeticion.FECHA);
        }

        /// <summary>
        /// Borra una repetición de la serie; si era la última, borra la reserva.
        /// </summary>
        public void BorrarRepeticion(RESERVA_REPETICION repeticion)
        {
            // Los recursos y asistentes de la repetición se borran en cascada
            Datos.Ejecutar("DELETE FROM RESERVA_REPETICION WHERE ID_RESERVA = @ID_RESERVA AND ID_REPETICION = @ID_REPETICION; " +
                "UPDATE RESERVA SET REPETICIONES = (SELECT COUNT(*) FROM RESERVA_REPETICION WHERE ID_RESERVA = @ID_RESERVA) WHERE ID_RESERVA = @ID_RESERVA; " +
                "DELETE FROM RESERVA WHERE ID_RESERVA = @ID_RESERVA AND REPETICIONES = 0",
                new { ID_RESERVA, repeticion.ID_REPETICION });
        }

        /// <summary>
        /// Repeticiones de las reservas pedidas o solicitadas por el usuario.
        /// </summary>
        /// <param name="orderBy">"Fecha" o "Campo asc|desc"</param>
        public static IQueryable Listar_MisReservas(string email, string orderBy)
        {
            // LOWER on both sides makes the email match case-insensitive.
            return ListarFilas("WHERE LOWER(r.EMAIL_SOLICITANTE) = LOWER(@email) OR LOWER(r.EMAIL_PETICIONARIO) = LOWER(@email)", email, orderBy);
        }

        /// <summary>
        /// Repeticiones pendientes de las salas de las que el usuario es responsable.
        /// </summary>
        public static IQueryable Listar_ReservasSalaResponsable(string email, string orderBy)
        {
            return ListarFilas("WHERE LOWER(s.EMAIL_RESPONSABLE) = LOWER(@email) AND rr.ESTADO = 'P'", email, orderBy);
        }

        /// <summary>
        /// Recursos pedidos y sin gestionar de las repeticiones no canceladas, de los que el usuario es responsable en la sala.
        /// </summary>
        public static IQueryable Listar_ReservasSalaRecursosResponsable(string email, string orderBy)
        {
            // One row per requested resource, so a repetition can appear several times. The extra
            // columns replace the NULL defaults of ListarFilas.
            return ListarFilas("JOIN RESERVA_REPETICION_TIPO_RECURSO rt ON rt.ID_RESERVA = rr.ID_RESERVA AND rt.ID_REPETICION = rr.ID_REPETICION " +
                "JOIN SALA_TIPO_RECURSO st ON st.ID_SALA = rr.ID_SALA AND st.ID_TIPO_RECURSO = rt.ID_TIPO_RECURSO " +
                "JOIN TIPO_RECURSO t ON t.ID_TIPO_RECURSO = rt.ID_TIPO_RECURSO " +
                "WHERE LOWER(st.EMAIL_RESPONSABLE) = LOWER(@email) AND NOT rt.GESTIONADO AND rr.ESTADO <> 'C'", email, orderBy,
                ", rt.ID_TIPO_RECURSO, t.DESC_TIPO_RECURSO");
        }

        #endregion

        #region "Métodos privados"

        /// <summary>
        /// Solo las salas de formación o especiales con responsable (que no es el solicitante) requieren su aprobación.
        /// </summary>
        private bool RequiereAprobacion(SALA sala)
        {
            // Equals is an ordinal, case-sensitive comparison, so the same address in different
            // case still requires approval.
            return (sala.TIPO_SALA == 'F' || sala.TIPO_SALA == 'E') && !string.IsNullOrWhiteSpace(sala.EMAIL_RESPONSABLE) && !sala.EMAIL_RESPONSABLE.Equals(EMAIL_SOLICITANTE);
        }

        private static bool EsFinSemana(DateTime fecha)
        {
            return fecha.DayOfWeek == DayOfWeek.Saturday || fecha.DayOfWeek == DayOfWeek.Sunday;
        }

        private static string Li(string texto)
        {
            return "<LI>" + texto + "</LI>";
        }

        private static StringBuilder FechasFinSemana(bool finSemanaNoReservable, IEnumerable<RESERVA_REPETICION> repeticiones)
        {
            StringBuilder fechas = new StringBuilder();
            if (finSemanaNoReservable)
                foreach (RESERVA_REPETICION rep in repeticiones.Where(r => EsFinSemana(r.FECHA)))
                    fechas.Append(fechas.Length > 0 ? ", " : "").Append(rep.FECHA.ToShortDateString());
            return fechas;
        }

        /// <summary>
        /// Errores de sala, fecha y horas obligatorias y de hora de inicio posterior a la de fin.
        /// </summary>
        private static StringBuilder ValidarCampos(int idSala, DateTime fecha, TimeSpan horaIni, TimeSpan horaFin)
        {
            StringBuilder errores = new StringBuilder();
            if (idSala <= 0)
                errores.Append(Li("Seleccione una sala."));
            // An unset DateTime is MinValue, so a missing date fails here.
            if (fecha <= DateTime.MinValue)
                errores.Append(Li("La fecha de inicio es obligatoria."));
            // TimeSpan.MinValue is the "unset" default of HORA_INI and HORA_FIN.
            if (horaIni == TimeSpan.MinValue)
                errores.Append(Li("La hora de inicio es obligatoria."));
            if (horaFin == TimeSpan.MinValue)
                errores.Append(Li("La hora de fin es obligatoria."));
            // Equal hours are also rejected; the end must be strictly later.
            if (horaIni != TimeSpan.MinValue && horaFin != TimeSpan.MinValue && horaIni >= horaFin)
                errores.Append(Li("La hora de inicio debe ser anterior a la hora de fin."));
            return errores;
        }

        /// <summary>
        /// Errores de solape de las repeticiones con otras repeticiones no canceladas de la misma sala.
        /// </summary>
        /// <param name="idRepeticion">0: se excluyen todas las repeticiones de esta reserva; si no, solo esa</param>
        private StringBuilder ValidarSolapes(List<RESERVA_REPETICION> repeticiones, int idRepeticion)
        {
            StringBuilder errores = new StringBuilder();
            List<RESERVA_REPETICION> activas = repeticiones.Where(r => r.ESTADO != 'C').ToList();
            // With no active repetitions, the database is not queried.
            if (activas.Count == 0)
                return errores;
            // A repetition without its own room falls back to the series room.
            Func<RESERVA_REPETICION, int> sala = r => r.ID_SALA > 0 ? r.ID_SALA : ID_SALA;
            List<OCUPACION> ocupadas;
            using (IDbConnection cn = Datos.Conexion())
            {
                // A single query covers every room and the whole date span from first to last;
                // matching by room and day is done in memory below.
                ocupadas = cn.Query<OCUPACION>("SELECT ID_SALA, FECHA, HORA_INI, HORA_FIN FROM RESERVA_REPETICION " +
                    "WHERE ID_SALA = ANY(@salas) AND FECHA BETWEEN @desde AND @hasta AND ESTADO <> 'C' " +
                    "AND NOT (ID_RESERVA = @ID_RESERVA AND (@idRepeticion = 0 OR ID_REPETICION = @idRepeticion))",
                    new { salas = activas.Select(sala).Distinct().ToArray(), desde = activas.Min(r => r.FECHA).Date, hasta = activas.Max(r => r.FECHA).Date, ID_RESERVA, idRepeticion }).ToList();
            }
            foreach (RESERVA_REPETICION rep in activas)
                foreach (OCUPACION o in ocupadas.Where(o => o.ID_SALA == sala(rep) && o.FECHA.Date == rep.FECHA.Date && o.HORA_INI < rep.HORA_FIN && o.HORA_FIN > rep.HORA_INI))
                    errores.Append(Li(string.Format("La sala ya está reservada el {0} de {1:hh\\:mm} a {2:hh\\:mm}.", rep.FECHA.ToShortDateString(), o.HORA_INI, o.HORA_FIN)));
            return errores;
        }

        /// <summary>
        /// Fechas de las repeticiones según la periodicidad.
        /// </summary>
        private List<DateTime> CalcularFechas()
        {
            DateTime inicio = FECHA_INI.Date;
            // A null, zero or negative INTERVALO becomes 1.
            int intervalo = Math.Max(INTERVALO ?? 1, 1);
            List<DateTime> fechas = new List<DateTime>();
            // Cabe otra fecha: REPETICIONES veces o, sin ellas, hasta FECHA_FIN; siempre al menos una
            Func<DateTime, bool> cabe = f => fechas.Count == 0 || (REPETICIONES > 0 ? fechas.Count < REPETICIONES : f <= FECHA_FIN.Date);
            // Ordered Sunday to Saturday so that the (int)DayOfWeek value (0-6) indexes it
            // directly.
            bool?[] dias = { DIAS_SEMANA_SU, DIAS_SEMANA_MO, DIAS_SEMANA_TU, DIAS_SEMANA_WE, DIAS_SEMANA_TH, DIAS_SEMANA_FR, DIAS_SEMANA_SA };
            if (!dias.Any(d => d == true))
                dias[(int)inicio.DayOfWeek] = true;

            switch (TIPO_FRECUENCIA)
            {
                case 'D':
                    // Example: start Monday 1, INTERVALO 2, REPETICIONES 3 gives the 1st, 3rd and
                    // 5th.
                    for (DateTime f = inicio; cabe(f); f = f.AddDays(intervalo))
                        fechas.Add(f);
                    break;
                case 'S':
                    // Semanas contadas desde la fecha de inicio, como en la página de periodicidad
                    for (int semana = 0; ; semana++)
                        for (int d = 0; d < 7; d++)
                        {
                            DateTime f = inicio.AddDays(semana * 7 * intervalo + d);
                            if (dias[(int)f.DayOfWeek] != true)
                                continue;
                            if (!cabe(f))
                                return fechas;
                            fechas.Add(f);
                        }
                case 'M':
                    // Only the first marked weekday in Sunday-first order is used for the monthly
                    // case.
                    DayOfWeek diaSemana = (DayOfWeek)Array.FindIndex(dias, d => d == true);
                    Func<DateTime, DateTime> fechaMes = mes => ORDEN_MES == null
                        ? mes.AddDays(Math.Min(DIA_MES ?? inicio.Day, DateTime.DaysInMonth(mes.Year, mes.Month)) - 1)
                        : DiaSemanaDelMes(mes, diaSemana, ORDEN_MES.Value);
                    DateTime primerMes = new DateTime(inicio.Year, inicio.Month, 1);
                    // If this month's date is already before the start, the series begins
                    // INTERVALO months later, not the next month. Example: start on the 20th,
                    // DIA_MES 10, INTERVALO 3 gives the 10th three months later.
                    if (fechaMes(primerMes) < inicio)
                        primerMes = primerMes.AddMonths(intervalo);
                    for (DateTime mes = primerMes; cabe(fechaMes(mes)); mes = mes.AddMonths(intervalo))
                        fechas.Add(fechaMes(mes));
                    break;
                default:
                    // Without a frequency there is a single date, the start.
                    fechas.Add(inicio);
                    break;
            }
            return fechas;
        }

        /// <summary>
        /// El orden-ésimo día de la semana del mes (orden -1: el último).
        /// </summary>
        private static DateTime DiaSemanaDelMes(DateTime mes, DayOfWeek diaSemana, int orden)
        {
            if (orden < 0)
            {
                DateTime ultimo = mes.AddMonths(1).AddDays(-1);
                // Steps back from the month's last day. Example: last day Thursday (4), Monday
                // wanted (1): (4 - 1 + 7) % 7 = 3, so three days earlier.
                return ultimo.AddDays(-(((int)ultimo.DayOfWeek - (int)diaSemana + 7) % 7));
            }
            // Example: month starting Wednesday (3), second Monday (1): (1 - 3 + 7) % 7 = 5 gives
            // the 6th, and + 7 gives the 13th.
            return mes.AddDays(((int)diaSemana - (int)mes.DayOfWeek + 7) % 7 + (orden - 1) * 7);
        }

        /// <summary>
        /// Avisa por correo al responsable de la sala de las repeticiones pendientes de su aprobación y a los responsables
        /// de los tipos de recurso pedidos.
        /// </summary>
        private void AvisarResponsables()
        {
            // Without a loaded room, no notice is sent at all.
            if (SALA == null)
                return;
            string asunto = "GRSalas: reserva \"" + DESCRIPCION + "\" de la sala " + SALA.DESC_SALA;
            // A single approval notice for the whole series, dated from FECHA_INI.
            if (RESERVA_REPETICION.Any(r => r.ESTADO == 'P'))
                AvisarAprobacion(SALA, FECHA_INI);
            // Only series-level resources are considered. Each responsible address gets one mail,
            // ignoring case, and empty addresses are skipped.
            foreach (string email in SALA.SALA_TIPO_RECURSO.Where(t => RESERVA_TIPO_RECURSO.Any(r => r.ID_TIPO_RECURSO == t.ID_TIPO_RECURSO))
                .Select(t => t.EMAIL_RESPONSABLE).Where(e => !string.IsNullOrEmpty(e)).Distinct(StringComparer.OrdinalIgnoreCase))
                GestorCorreo.Enviar(email, asunto + ": recursos solicitados",
                    string.Format("La reserva \"{0}\" de {1} desde el {2:dd/MM/yyyy} solicita recursos que usted gestiona.", DESCRIPCION, NOMBRE_SOLICITANTE, FECHA_INI));
        }

        /// <summary>
        /// Avisa por correo al responsable de la sala de que la reserva desde la fecha indicada está pendiente de su aprobación.
        /// </summary>
        private void AvisarAprobacion(SALA sala, DateTime fecha)
        {
            // A room without a responsible person gets no notice.
            if (!string.IsNullOrEmpty(sala.EMAIL_RESPONSABLE))
                GestorCorreo.Enviar(sala.EMAIL_RESPONSABLE, "GRSalas: reserva \"" + DESCRIPCION + "\" de la sala " + sala.DESC_SALA + " pendiente de aprobación",
                    string.Format("La reserva \"{0}\" de {1} desde el {2:dd/MM/yyyy} está pendiente de su aprobación.", DESCRIPCION, NOMBRE_SOLICITANTE, fecha));
        }

        /// <summary>
        /// Guarda el nuevo estado de la repetición y lo comunica por correo al solicitante (y al peticionario).
        /// </summary>
        private void CambiarEstado(RESERVA_REPETICION repeticion, char estado, string texto)
        {
            repeticion.ESTADO = estado;
            using (IDbConnection cn = Datos.Conexion())
            {
                cn.Execute("UPDATE RESERVA_REPETICION SET ESTADO = @estado WHERE ID_RESERVA = @ID_RESERVA AND ID_REPETICION = @ID_REPETICION",
                    new { estado = estado.ToString(), ID_RESERVA, repeticion.ID_REPETICION });
            }
            // Falls back to the series room, then to empty text.
            string sala = repeticion.SALA != null ? repeticion.SALA.DESC_SALA : SALA != null ? SALA.DESC_SALA : "";
            string asunto = "GRSalas: reserva " + texto;
            // In TimeSpan formats, "hh" is the hours component (0-23), and the colon must be
            // escaped as "\\:".
            string cuerpo = string.Format("Su reserva \"{0}\" de la sala {1} para el día {2:dd/MM/yyyy} de {3:hh\\:mm} a {4:hh\\:mm} ha sido {5}.",
                DESCRIPCION, sala, repeticion.FECHA, repeticion.HORA_INI, repeticion.HORA_FIN, texto);
            AvisarSolicitante(asunto, cuerpo);
        }

        /// <summary>
        /// Envía el correo al solicitante y al peticionario de la reserva.
        /// </summary>
        private void AvisarSolicitante(string asunto, string cuerpo)
        {
            // Empty addresses are skipped, and the same address in different case gets only one
            // mail.
            foreach (string email in new[] { EMAIL_SOLICITANTE, EMAIL_PETICIONARIO }.Where(e => !string.IsNullOrEmpty(e)).Distinct(StringComparer.OrdinalIgnoreCase))
                GestorCorreo.Enviar(email, asunto, cuerpo);
        }

        /// <summary>
        /// Filas de los listados de la página principal, ordenadas.
        /// </summary>
        private static IQueryable ListarFilas(string condicion, string email, string orderBy, string camposRecurso = ", NULL AS ID_TIPO_RECURSO, NULL AS DESC_TIPO_RECURSO")
        {
            List<FILA_LISTADO> filas;
            using (IDbConnection cn = Datos.Conexion())
            {
                filas = cn.Query<FILA_LISTADO>("SELECT rr.ID_RESERVA, rr.ID_REPETICION, rr.FECHA, rr.HORA_INI, rr.HORA_FIN, rr.ESTADO, r.DESCRIPCION, " +
                    "COALESCE(NULLIF(r.NOMBRE_SOLICITANTE, ''), r.EMAIL_SOLICITANTE) AS SOLICITANTE, s.DESC_SALA, s.EMAIL_RESPONSABLE AS RESPONSABLE_SALA, " +
                    "e.DESC_EDIFICIO, e.ID_PAIS" + camposRecurso + " " +
                    "FROM RESERVA_REPETICION rr JOIN RESERVA r ON r.ID_RESERVA = rr.ID_RESERVA JOIN SALA s ON s.ID_SALA = rr.ID_SALA " +
                    "JOIN EDIFICIO e ON e.ID_EDIFICIO = s.ID_EDIFICIO " + condicion, new { email }).ToList();
            }
            // Sorting is done in memory after the query.
            IQueryable<FILA_LISTADO> consulta = filas.AsQueryable();
            consulta = string.IsNullOrEmpty(orderBy) || orderBy.Trim().Equals("Fecha", StringComparison.OrdinalIgnoreCase)
                ? consulta.OrderBy(f => f.FECHA).ThenBy(f => f.HORA_INI)
                : consulta.OrderBy(orderBy);
            return new ResultadoBusqueda<FILA_LISTADO>(consulta);
        }

        #endregion

        /// <summary>
        /// Repetición ocupada de una sala.
        /// </summary>
        private class OCUPACION
        {
            public int ID_SALA { get; set; }
            public DateTime FECHA { get; set; }
            public TimeSpan HORA_INI { get; set; }
            public TimeSpan HORA_FIN { get; set; }
        }

        /// <summary>
        /// Fila de los listados de reservas de la página principal (una repetición, o un recurso pedido de una repetición).
        /// </summary>
        public class FILA_LISTADO
        {
            public int ID_RESERVA { get; set; }
            public int ID_REPETICION { get; set; }
            public DateTime FECHA { get; set; }
            public TimeSpan HORA_INI { get; set; }
            public TimeSpan HORA_FIN { get; set; }
            public string ESTADO { get; set; }
            public string DESCRIPCION { get; set; }
            public string SOLICITANTE { get; set; }
            public string DESC_SALA { get; set; }
            public string RESPONSABLE_SALA { get; set; }
            public string DESC_EDIFICIO { get; set; }
            public int ID_PAIS { get; set; }
            /// <summary>
            /// Nullable because only the resource listing fills these; the other listings select
            /// NULL.
            /// </summary>
            public int? ID_TIPO_RECURSO { get; set; }
            public string DESC_TIPO_RECURSO { get; set; }
        }
    }
}
