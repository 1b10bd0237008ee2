using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Linq;
using Dapper;
using RALVAVEX.GRSalas.BC.DAC;

namespace RALVAVEX.GRSalas.BC
{
    /// <summary>
    /// Reserva de sala (serie): datos comunes, periodicidad, repeticiones, recursos y convocatoria.
    /// Las reglas (Validar, CalculaDatos, aceptar/cancelar...) están en RESERVA.Reglas.cs.
    /// </summary>
    public partial class RESERVA
    {
        private SALA _SALA;
        /// <summary>
        /// Created lazily in the getter because the onAdd callback needs this, which a field
        /// initializer cannot use.
        /// </summary>
        private EntitySet<RESERVA_REPETICION> _RESERVA_REPETICION;
        private readonly EntitySet<RESERVA_TIPO_RECURSO> _RESERVA_TIPO_RECURSO = new EntitySet<RESERVA_TIPO_RECURSO>();

        public int ID_RESERVA { get; set; }
        /// <summary>Sala (int.MinValue: ninguna). Se fija al asignar SALA.</summary>
        public int ID_SALA { get; set; } = int.MinValue;
        public DateTime FECHA_INI { get; set; }
        public DateTime FECHA_FIN { get; set; }
        public TimeSpan HORA_INI { get; set; } = TimeSpan.MinValue;
        public TimeSpan HORA_FIN { get; set; } = TimeSpan.MinValue;
        public string NOMBRE_SOLICITANTE { get; set; }
        public string NOMBRE_PETICIONARIO { get; set; }
        public string EMAIL_PETICIONARIO { get; set; }
        public string EMAIL_SOLICITANTE { get; set; }
        public string DESCRIPCION { get; set; }
        public string OBSERVACIONES { get; set; }
        /// <summary>D diaria, S semanal, M mensual.</summary>
        public char? TIPO_FRECUENCIA { get; set; }
        public int? INTERVALO { get; set; }
        public int? REPETICIONES { get; set; }
        public int? ORDEN_MES { get; set; }
        public int? DIA_MES { get; set; }
        public bool? DIAS_SEMANA_MO { get; set; }
        public bool? DIAS_SEMANA_TU { get; set; }
        public bool? DIAS_SEMANA_WE { get; set; }
        public bool? DIAS_SEMANA_TH { get; set; }
        public bool? DIAS_SEMANA_FR { get; set; }
        public bool? DIAS_SEMANA_SA { get; set; }
        public bool? DIAS_SEMANA_SU { get; set; }

        /// <summary>Sala; al asignarla se actualiza ID_SALA (int.MinValue si es null).</summary>
        public SALA SALA
        {
            get { return _SALA; }
            // Keeps ID_SALA in sync; setting ID_SALA directly leaves SALA unchanged.
            set { _SALA = value; ID_SALA = value == null ? int.MinValue : value.ID_SALA; }
        }

        /// <summary>Repeticiones; al añadir una, su RESERVA pasa a ser esta.</summary>
        public EntitySet<RESERVA_REPETICION> RESERVA_REPETICION
        {
            // On each Add, the repetition's RESERVA is set to this reservation, which also copies
            // ID_RESERVA.
            get { return _RESERVA_REPETICION ?? (_RESERVA_REPETICION = new EntitySet<RESERVA_REPETICION>(r => r.RESERVA = this, null)); }
            // Assign replaces the contents of the existing set, so the onAdd callback remains in
            // force.
            set { RESERVA_REPETICION.Assign(value); }
        }

        /// <summary>Recursos pedidos para toda la serie.</summary>
        public EntitySet<RESERVA_TIPO_RECURSO> RESERVA_TIPO_RECURSO
        {
            get { return _RESERVA_TIPO_RECURSO; }
            set { _RESERVA_TIPO_RECURSO.Assign(value); }
        }

        /// <summary>Convocatoria con sus asistentes (null si no hay).</summary>
        public RESERVA_CONVOCATORIA RESERVA_CONVOCATORIA { get; set; }

        /// <summary>
        /// Reserva nueva (ID 0, sin sala ni horas).
        /// </summary>
        public RESERVA()
        {
        }

        /// <summary>
        /// Carga la reserva con su sala (edificio, zona horaria), repeticiones (sala, recursos, asistentes), recursos y convocatoria.
        /// </summary>
        public RESERVA(int idReserva)
        {
            // Set even when the row does not exist; everything else then keeps its defaults.
            ID_RESERVA = idReserva;
            using (IDbConnection c = Datos.Conexion())
            {
                RESERVA leida = Cargar(c, idReserva);
                if (leida != null)
                {
                    Datos.Copiar(leida, this);
                }
            }
        }

        #region "Métodos"

        /// <summary>
        /// Lee la reserva completa (null si no existe).
        /// </summary>
        internal static RESERVA Cargar(IDbConnection c, int idReserva)
        {
            var parametros = new { idReserva };
            RESERVA r = c.QueryFirstOrDefault<RESERVA>("SELECT * FROM RESERVA WHERE ID_RESERVA = @idReserva", parametros);
            if (r == null)
            {
                return null;
            }
            // One query loads the series room and every room used by its repetitions, so the
            // dictionary lookups below can find them.
            Dictionary<int, SALA> salas = BC.SALA.Cargar(c,
                @"WHERE ID_SALA IN (SELECT ID_SALA FROM RESERVA WHERE ID_RESERVA = @idReserva
                                    UNION SELECT ID_SALA FROM RESERVA_REPETICION WHERE ID_RESERVA = @idReserva)", parametros)
                .ToDictionary(s => s.ID_SALA);
            r.SALA = salas[r.ID_SALA];

            // Grouped by ID_REPETICION. A lookup on a missing key yields an empty sequence, so
            // repetitions without resources need no check.
            ILookup<int, RESERVA_REPETICION_TIPO_RECURSO> recursos = c.Query<RESERVA_REPETICION_TIPO_RECURSO>(
                "SELECT * FROM RESERVA_REPETICION_TIPO_RECURSO WHERE ID_RESERVA = @idReserva ORDER BY ID_TIPO_RECURSO", parametros).ToLookup(x => x.ID_REPETICION);
            ILookup<int, RESERVA_REPETICION_CONVOCATORIA_ASISTENTE> asistentes = c.Query<RESERVA_REPETICION_CONVOCATORIA_ASISTENTE>(
                "SELECT * FROM RESERVA_REPETICION_CONVOCATORIA_ASISTENTE WHERE ID_RESERVA = @idReserva ORDER BY ID_ASISTENTE", parametros).ToLookup(x => x.ID_REPETICION);
            foreach (RESERVA_REPETICION rep in c.Query<RESERVA_REPETICION>(
                "SELECT * FROM RESERVA_REPETICION WHERE ID_RESERVA = @idReserva ORDER BY ID_REPETICION", parametros))
            {
                rep.SALA = salas[rep.ID_SALA];
                rep.RESERVA_REPETICION_TIPO_RECURSO.AddRange(recursos[rep.ID_REPETICION]);
                foreach (RESERVA_REPETICION_CONVOCATORIA_ASISTENTE a in asistentes[rep.ID_REPETICION])
                {
                    // The setter copies ID_RESERVA and ID_REPETICION from the repetition.
                    a.RESERVA_REPETICION = rep;
                    rep.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE.Add(a);
                }
                // Add runs the onAdd callback, linking the repetition to r.
                r.RESERVA_REPETICION.Add(rep);
            }

            r.RESERVA_TIPO_RECURSO.AddRange(c.Query<RESERVA_TIPO_RECURSO>(
                "SELECT * FROM RESERVA_TIPO_RECURSO WHERE ID_RESERVA = @idReserva ORDER BY ID_TIPO_RECURSO", parametros));
            r.RESERVA_CONVOCATORIA = c.QueryFirstOrDefault<RESERVA_CONVOCATORIA>(
                "SELECT * FROM RESERVA_CONVOCATORIA WHERE ID_RESERVA = @idReserva", parametros);
            if (r.RESERVA_CONVOCATORIA != null)
            {
                r.RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE.AddRange(c.Query<RESERVA_CONVOCATORIA_ASISTENTE>(
                    "SELECT * FROM RESERVA_CONVOCATORIA_ASISTENTE WHERE ID_RESERVA = @idReserva ORDER BY ID_ASISTENTE", parametros));
            }
            return r;
        }

        /// <summary>
        /// Valida la reserva (Validar, en RESERVA.Reglas.cs) y la guarda con todos sus hijos.
        /// </summary>
        public void Guardar()
        {
            // Validar throws on errors rather than returning false. Notices are sent only after
            // the data is saved.
            if (Validar(true))
            {
                GuardarDatos();
                AvisarResponsables();
            }
        }

        /// <summary>
        /// Alta o modificación de la reserva, sin validar, en una transacción: la fila de RESERVA y, sustituyendo las
        /// guardadas, sus repeticiones (con recursos y asistentes), recursos y convocatoria (con asistentes).
        /// Fija ID_RESERVA (en el alta) y los ID_RESERVA / ID_REPETICION de los hijos. Se ignoran los recursos sin tipo (ID &lt;= 0).
        /// </summary>
        internal void GuardarDatos()
        {
            using (IDbConnection c = Datos.Conexion())
            using (IDbTransaction t = c.BeginTransaction())
            {
                if (ID_RESERVA == 0)
                {
                    // The parent row goes first because every child below needs its ID_RESERVA.
                    Datos.Insertar(c, this, "ID_RESERVA");
                }
                else
                {
                    Datos.Actualizar(c, this, "ID_RESERVA");
                    // Children are not merged: the stored rows are deleted and everything is
                    // reinserted from memory, including GESTIONADO flags and states.
                    c.Execute(@"DELETE FROM RESERVA_REPETICION WHERE ID_RESERVA = @ID_RESERVA;
                                DELETE FROM RESERVA_TIPO_RECURSO WHERE ID_RESERVA = @ID_RESERVA;
                                DELETE FROM RESERVA_CONVOCATORIA WHERE ID_RESERVA = @ID_RESERVA;", new { ID_RESERVA });
                }
                foreach (RESERVA_REPETICION rep in RESERVA_REPETICION)
                {
                    rep.ID_RESERVA = ID_RESERVA;
                    InsertarRepeticion(c, rep);
                }
                // Resources without a type (ID <= 0) are not saved.
                foreach (RESERVA_TIPO_RECURSO r in RESERVA_TIPO_RECURSO.Where(r => r.ID_TIPO_RECURSO > 0))
                {
                    r.ID_RESERVA = ID_RESERVA;
                    Datos.Insertar(c, r);
                }
                if (RESERVA_CONVOCATORIA != null)
                {
                    RESERVA_CONVOCATORIA.ID_RESERVA = ID_RESERVA;
                    // An existing identifier is kept across saves; a new GUID is made only the
                    // first time.
                    if (string.IsNullOrEmpty(RESERVA_CONVOCATORIA.ID_CONVOCATORIA))
                    {
                        RESERVA_CONVOCATORIA.ID_CONVOCATORIA = Guid.NewGuid().ToString();
                    }
                    Datos.Insertar(c, RESERVA_CONVOCATORIA);
                    foreach (RESERVA_CONVOCATORIA_ASISTENTE a in RESERVA_CONVOCATORIA.RESERVA_CONVOCATORIA_ASISTENTE)
                    {
                        a.ID_RESERVA = ID_RESERVA;
                        Datos.Insertar(c, a);
                    }
                }
                // Nothing persists until this commit; an exception before it leaves the
                // transaction uncommitted when disposed.
                t.Commit();
            }
        }

        /// <summary>
        /// Inserta una repetición (su ID_RESERVA / ID_REPETICION ya fijados) con sus recursos y asistentes.
        /// </summary>
        internal static void InsertarRepeticion(IDbConnection c, RESERVA_REPETICION rep)
        {
            // The repetition row goes first, since its resources and attendees reference it.
            Datos.Insertar(c, rep);
            foreach (RESERVA_REPETICION_TIPO_RECURSO r in rep.RESERVA_REPETICION_TIPO_RECURSO.Where(r => r.ID_TIPO_RECURSO > 0))
            {
                r.ID_RESERVA = rep.ID_RESERVA;
                r.ID_REPETICION = rep.ID_REPETICION;
                Datos.Insertar(c, r);
            }
            foreach (RESERVA_REPETICION_CONVOCATORIA_ASISTENTE a in rep.RESERVA_REPETICION_CONVOCATORIA_ASISTENTE)
            {
                a.ID_RESERVA = rep.ID_RESERVA;
                a.ID_REPETICION = rep.ID_REPETICION;
                Datos.Insertar(c, a);
            }
        }

        /// <summary>
        /// Elimina la reserva con todas sus repeticiones, recursos y convocatoria.
        /// </summary>
        public void Borrar()
        {
            // Child rows go by cascade from this single delete.
            Datos.Ejecutar("DELETE FROM RESERVA WHERE ID_RESERVA = @ID_RESERVA", new { ID_RESERVA });
        }

        #endregion
    }

    /// <summary>
    /// Repetición (ocurrencia) de una reserva: fecha, horas, sala y estado propios.
    /// </summary>
    public partial class RESERVA_REPETICION
    {
        private RESERVA _RESERVA;
        private SALA _SALA;
        private readonly EntitySet<RESERVA_REPETICION_TIPO_RECURSO> _RESERVA_REPETICION_TIPO_RECURSO = new EntitySet<RESERVA_REPETICION_TIPO_RECURSO>();
        private readonly EntitySet<RESERVA_REPETICION_CONVOCATORIA_ASISTENTE> _RESERVA_REPETICION_CONVOCATORIA_ASISTENTE = new EntitySet<RESERVA_REPETICION_CONVOCATORIA_ASISTENTE>();

        public int ID_RESERVA { get; set; }
        public int ID_REPETICION { get; set; }
        /// <summary>P pendiente, A aceptada, C cancelada.</summary>
        public char ESTADO { get; set; } = 'P';
        public DateTime FECHA { get; set; }
        public TimeSpan HORA_INI { get; set; } = TimeSpan.MinValue;
        public TimeSpan HORA_FIN { get; set; } = TimeSpan.MinValue;
        public int ID_SALA { get; set; } = int.MinValue;

        /// <summary>Reserva (serie); al asignarla se actualiza ID_RESERVA.</summary>
        public RESERVA RESERVA
        {
            get { return _RESERVA; }
            // Assigning null does not clear ID_RESERVA.
            set { _RESERVA = value; if (value != null) ID_RESERVA = value.ID_RESERVA; }
        }

        /// <summary>Sala; al asignarla se actualiza ID_SALA (int.MinValue si es null).</summary>
        public SALA SALA
        {
            get { return _SALA; }
            set { _SALA = value; ID_SALA = value == null ? int.MinValue : value.ID_SALA; }
        }

        /// <summary>Recursos pedidos para esta repetición.</summary>
        public EntitySet<RESERVA_REPETICION_TIPO_RECURSO> RESERVA_REPETICION_TIPO_RECURSO
        {
            get { return _RESERVA_REPETICION_TIPO_RECURSO; }
            set { _RESERVA_REPETICION_TIPO_RECURSO.Assign(value); }
        }

        /// <summary>Asistentes convocados a esta repetición.</summary>
        public EntitySet<RESERVA_REPETICION_CONVOCATORIA_ASISTENTE> RESERVA_REPETICION_CONVOCATORIA_ASISTENTE
        {
            get { return _RESERVA_REPETICION_CONVOCATORIA_ASISTENTE; }
            set { _RESERVA_REPETICION_CONVOCATORIA_ASISTENTE.Assign(value); }
        }
    }

    /// <summary>
    /// Recurso pedido para toda la serie de una reserva.
    /// </summary>
    public partial class RESERVA_TIPO_RECURSO
    {
        public int ID_RESERVA { get; set; }
        public int ID_TIPO_RECURSO { get; set; }
    }

    /// <summary>
    /// Recurso pedido para una repetición; GESTIONADO cuando su responsable lo ha atendido.
    /// </summary>
    public partial class RESERVA_REPETICION_TIPO_RECURSO
    {
        public int ID_RESERVA { get; set; }
        public int ID_REPETICION { get; set; }
        public int ID_TIPO_RECURSO { get; set; }
        public bool GESTIONADO { get; set; }
    }

    /// <summary>
    /// Convocatoria de una reserva (ID_CONVOCATORIA: identificador de la convocatoria, se genera al guardarla).
    /// </summary>
    public partial class RESERVA_CONVOCATORIA
    {
        private readonly EntitySet<RESERVA_CONVOCATORIA_ASISTENTE> _RESERVA_CONVOCATORIA_ASISTENTE = new EntitySet<RESERVA_CONVOCATORIA_ASISTENTE>();

        public string ID_CONVOCATORIA { get; set; }
        public int ID_RESERVA { get; set; }

        /// <summary>Asistentes convocados a la serie.</summary>
        public EntitySet<RESERVA_CONVOCATORIA_ASISTENTE> RESERVA_CONVOCATORIA_ASISTENTE
        {
            get { return _RESERVA_CONVOCATORIA_ASISTENTE; }
            set { _RESERVA_CONVOCATORIA_ASISTENTE.Assign(value); }
        }
    }

    /// <summary>
    /// Asistente convocado a la serie de una reserva.
    /// </summary>
    public partial class RESERVA_CONVOCATORIA_ASISTENTE
    {
        public int ID_RESERVA { get; set; }
        public string EMAIL_ASISTENTE { get; set; }
        public string NOMBRE_ASISTENTE { get; set; }
    }

    /// <summary>
    /// Asistente convocado a una repetición.
    /// </summary>
    public partial class RESERVA_REPETICION_CONVOCATORIA_ASISTENTE
    {
        private RESERVA_REPETICION _RESERVA_REPETICION;

        public int ID_RESERVA { get; set; }
        public int ID_REPETICION { get; set; }
        public string EMAIL_ASISTENTE { get; set; }
        public string NOMBRE_ASISTENTE { get; set; }

        /// <summary>Repetición; al asignarla se actualizan ID_RESERVA e ID_REPETICION.</summary>
        public RESERVA_REPETICION RESERVA_REPETICION
        {
            get { return _RESERVA_REPETICION; }
            set
            {
                _RESERVA_REPETICION = value;
                // Assigning null keeps the previous IDs.
                if (value != null)
                {
                    ID_RESERVA = value.ID_RESERVA;
                    ID_REPETICION = value.ID_REPETICION;
                }
            }
        }
    }
}
