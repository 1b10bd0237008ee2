using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Linq;
using System.Linq.Dynamic;
using Dapper;
using RALVAVEX.GRSalas.BC.DAC;

namespace RALVAVEX.GRSalas.BC
{
    /// <summary>
    /// Sala de reuniones de un edificio.
    /// </summary>
    public partial class SALA
    {
        private EDIFICIO _EDIFICIO;
        private readonly EntitySet<SALA_TIPO_RECURSO> _SALA_TIPO_RECURSO = new EntitySet<SALA_TIPO_RECURSO>();
        private readonly EntitySet<PREFERENCIAS> _PREFERENCIAS = new EntitySet<PREFERENCIAS>();
        private readonly EntitySet<RESERVA> _RESERVA = new EntitySet<RESERVA>();
        private readonly EntitySet<RESERVA_REPETICION> _RESERVA_REPETICION = new EntitySet<RESERVA_REPETICION>();

        public int ID_SALA { get; set; }
        public int ID_EDIFICIO { get; set; }
        public string DESC_SALA { get; set; }
        public string UBICACION { get; set; }
        /// <summary>N normal, F formación, E especial ('\0' sin tipo).</summary>
        public char TIPO_SALA { get; set; }
        public bool RESERVABLE { get; set; }
        public bool RESERVABLE_FIN_DE_SEMANA { get; set; }
        public bool AUDIOVISUAL { get; set; }
        public bool VIDEOCONFERENCIA { get; set; }
        public bool BAJA { get; set; }
        public string EMAIL_RESPONSABLE { get; set; }
        public int CAPACIDAD { get; set; }
        public string OBSERVACIONES { get; set; }
        public int? REPETICION_DIAS { get; set; }
        public int? REPETICION_VECES { get; set; }
        public Binary IMAGEN { get; set; }

        /// <summary>Edificio; al asignarlo se actualiza ID_EDIFICIO.</summary>
        public EDIFICIO EDIFICIO
        {
            get { return _EDIFICIO; }
            set { _EDIFICIO = value; ID_EDIFICIO = value == null ? 0 : value.ID_EDIFICIO; }
        }

        /// <summary>Tipos de recurso de la sala (se guardan con la sala).</summary>
        public EntitySet<SALA_TIPO_RECURSO> SALA_TIPO_RECURSO
        {
            get { return _SALA_TIPO_RECURSO; }
            set { _SALA_TIPO_RECURSO.Assign(value); }
        }

        /// <summary>Preferencias que apuntan a la sala (no se cargan).</summary>
        public EntitySet<PREFERENCIAS> PREFERENCIAS
        {
            get { return _PREFERENCIAS; }
            set { _PREFERENCIAS.Assign(value); }
        }

        /// <summary>Reservas de la sala (no se cargan).</summary>
        public EntitySet<RESERVA> RESERVA
        {
            get { return _RESERVA; }
            set { _RESERVA.Assign(value); }
        }

        /// <summary>Repeticiones de reserva de la sala (no se cargan).</summary>
        public EntitySet<RESERVA_REPETICION> RESERVA_REPETICION
        {
            get { return _RESERVA_REPETICION; }
            set { _RESERVA_REPETICION.Assign(value); }
        }

        /// <summary>
        /// Sala nueva (ID 0).
        /// </summary>
        public SALA()
        {
        }

        /// <summary>
        /// Carga la sala con su edificio y sus tipos de recurso. Si no existe (p. ej. int.MinValue) queda vacía con ese ID.
        /// </summary>
        public SALA(int idSala)
        {
            ID_SALA = idSala;
            using (IDbConnection c = Datos.Conexion())
            {
                SALA leida = Cargar(c, "WHERE ID_SALA = @idSala", new { idSala }).FirstOrDefault();
                if (leida != null)
                {
                    Datos.Copiar(leida, this);
                }
            }
        }

        /// <summary>
        /// Fila de la búsqueda de salas.
        /// </summary>
        public class FILA_BUSQUEDA
        {
            public int Codigo { get; set; }
            public string Descripcion { get; set; }
            public string Edificio { get; set; }
            public int IdPais { get; set; }
            /// <summary>N, F o E.</summary>
            public string TipoSala { get; set; }
            public int Capacidad { get; set; }
            public string Ubicacion { get; set; }
            public bool Baja { get; set; }
        }

        #region "Métodos"

        /// <summary>
        /// Lee las salas que cumplen el filtro SQL (WHERE/ORDER BY) con su edificio, zona horaria y tipos de recurso.
        /// </summary>
        internal static List<SALA> Cargar(IDbConnection c, string filtro, object parametros)
        {
            List<SALA> salas = c.Query<SALA>("SELECT * FROM SALA " + filtro, parametros).AsList();
            int[] ids = salas.Select(s => s.ID_SALA).ToArray();
            int[] idsEdificio = salas.Select(s => s.ID_EDIFICIO).Distinct().ToArray();
            Dictionary<int, EDIFICIO> edificios = BC.EDIFICIO.Cargar(c, "WHERE ID_EDIFICIO = ANY(@idsEdificio)", new { idsEdificio })
                                                      .ToDictionary(e => e.ID_EDIFICIO);
            ILookup<int, SALA_TIPO_RECURSO> recursos = c.Query<SALA_TIPO_RECURSO>(
                "SELECT * FROM SALA_TIPO_RECURSO WHERE ID_SALA = ANY(@ids) ORDER BY ID_TIPO_RECURSO", new { ids }).ToLookup(r => r.ID_SALA);
            foreach (SALA s in salas)
            {
                s.EDIFICIO = edificios[s.ID_EDIFICIO];
                s.SALA_TIPO_RECURSO.AddRange(recursos[s.ID_SALA]);
            }
            return salas;
        }

        /// <summary>
        /// De los países indicados, los que tienen salas reservables de alta (null si no se indican países).
        /// </summary>
        public static List<DatoPais> ListarPaisesConSalas(DatoPais[] paises)
        {
            if (paises == null)
            {
                return null;
            }
            List<int> conSalas = Datos.Lista<int>(
                @"SELECT DISTINCT E.ID_PAIS FROM SALA S JOIN EDIFICIO E ON E.ID_EDIFICIO = S.ID_EDIFICIO
                  WHERE NOT S.BAJA AND S.RESERVABLE AND NOT E.BAJA");
            return paises.Where(p => conSalas.Contains(p.ID_PAIS)).ToList();
        }

        /// <summary>
        /// Salas reservables de alta de un edificio (campos ID_SALA / DESC_SALA).
        /// </summary>
        public static List<SALA> ListarSalasEdificio(int idEdificio)
        {
            return ListarSalasEdificio(idEdificio, null, null);
        }

        /// <summary>
        /// Salas reservables de alta de un edificio; con videoconferencia / audiovisual = true solo las que lo tienen.
        /// </summary>
        public static List<SALA> ListarSalasEdificio(int idEdificio, bool? videoconferencia, bool? audiovisual)
        {
            return Datos.Lista<SALA>(
                @"SELECT ID_SALA, DESC_SALA, ID_EDIFICIO, CAPACIDAD, TIPO_SALA, EMAIL_RESPONSABLE FROM SALA
                  WHERE ID_EDIFICIO = @idEdificio AND NOT BAJA AND RESERVABLE
                    AND (@videoconferencia IS NULL OR VIDEOCONFERENCIA = @videoconferencia)
                    AND (@audiovisual IS NULL OR AUDIOVISUAL = @audiovisual)
                  ORDER BY DESC_SALA",
                new { idEdificio, videoconferencia, audiovisual });
        }

        /// <summary>
        /// Búsqueda de salas ordenada por "Campo asc|desc". Los filtros nulos (o país &lt;= 0) no filtran;
        /// videoconferencia / audiovisual = true exigen la característica.
        /// </summary>
        public static ResultadoBusqueda<FILA_BUSQUEDA> Listar(string nombre, int? idPais, int? idEdificio, char? tipoSala, int? idTipoRecurso,
                                                              bool baja, bool? videoconferencia, bool? audiovisual, string orderBy)
        {
            List<FILA_BUSQUEDA> filas = Datos.Lista<FILA_BUSQUEDA>(
                @"SELECT S.ID_SALA AS Codigo, S.DESC_SALA AS Descripcion, E.DESC_EDIFICIO AS Edificio, E.ID_PAIS AS IdPais,
                         S.TIPO_SALA AS TipoSala, S.CAPACIDAD AS Capacidad, S.UBICACION AS Ubicacion, S.BAJA AS Baja
                  FROM SALA S JOIN EDIFICIO E ON E.ID_EDIFICIO = S.ID_EDIFICIO
                  WHERE S.BAJA = @baja AND S.DESC_SALA ILIKE '%' || COALESCE(@nombre, '') || '%'
                    AND (COALESCE(@idPais, 0) <= 0 OR E.ID_PAIS = @idPais)
                    AND (@idEdificio IS NULL OR S.ID_EDIFICIO = @idEdificio)
                    AND (@tipoSala IS NULL OR S.TIPO_SALA = @tipoSala)
                    AND (@idTipoRecurso IS NULL OR EXISTS (SELECT 1 FROM SALA_TIPO_RECURSO R
                                                           WHERE R.ID_SALA = S.ID_SALA AND R.ID_TIPO_RECURSO = @idTipoRecurso))
                    AND (@videoconferencia IS NULL OR S.VIDEOCONFERENCIA = @videoconferencia)
                    AND (@audiovisual IS NULL OR S.AUDIOVISUAL = @audiovisual)",
                new { nombre, idPais, idEdificio, tipoSala = tipoSala?.ToString(), idTipoRecurso, baja, videoconferencia, audiovisual });
            return new ResultadoBusqueda<FILA_BUSQUEDA>(filas.AsQueryable().OrderBy(orderBy));
        }

        /// <summary>
        /// Alta o modificación de la sala con sus tipos de recurso (los quitados se borran).
        /// </summary>
        public void Guardar()
        {
            Datos.Validar((!string.IsNullOrWhiteSpace(DESC_SALA), "El nombre de la sala es obligatorio"),
                          (ID_EDIFICIO > 0, "El edificio es obligatorio"),
                          (TIPO_SALA != '\0', "El tipo de sala es obligatorio"),
                          (SALA_TIPO_RECURSO.All(r => r.ID_TIPO_RECURSO > 0), "Seleccione el tipo de cada recurso"));
            using (IDbConnection c = Datos.Conexion())
            using (IDbTransaction t = c.BeginTransaction())
            {
                Datos.Guardar(c, this, "ID_SALA");
                c.Execute("DELETE FROM SALA_TIPO_RECURSO WHERE ID_SALA = @ID_SALA", new { ID_SALA });
                foreach (SALA_TIPO_RECURSO r in SALA_TIPO_RECURSO)
                {
                    r.ID_SALA = ID_SALA;
                    Datos.Insertar(c, r);
                }
                t.Commit();
            }
        }

        /// <summary>
        /// Indica si la sala tiene reservas.
        /// </summary>
        public bool ExisteRelaciones()
        {
            return Datos.Lista<bool>(
                @"SELECT EXISTS (SELECT 1 FROM RESERVA WHERE ID_SALA = @ID_SALA)
                      OR EXISTS (SELECT 1 FROM RESERVA_REPETICION WHERE ID_SALA = @ID_SALA)", new { ID_SALA })[0];
        }

        /// <summary>
        /// Elimina la sala con sus tipos de recurso; si tiene reservas la da de baja (BAJA = true) en lugar de borrarla.
        /// </summary>
        public void Borrar()
        {
            if (ExisteRelaciones())
            {
                Datos.Ejecutar("UPDATE SALA SET BAJA = true WHERE ID_SALA = @ID_SALA", new { ID_SALA });
                BAJA = true;
            }
            else
            {
                Datos.Ejecutar("DELETE FROM SALA WHERE ID_SALA = @ID_SALA", new { ID_SALA });
            }
        }

        #endregion
    }

    /// <summary>
    /// Tipo de recurso disponible en una sala, con su responsable.
    /// </summary>
    public partial class SALA_TIPO_RECURSO
    {
        public int ID_SALA { get; set; }
        public int ID_TIPO_RECURSO { get; set; }
        public string EMAIL_RESPONSABLE { get; set; }
    }
}
