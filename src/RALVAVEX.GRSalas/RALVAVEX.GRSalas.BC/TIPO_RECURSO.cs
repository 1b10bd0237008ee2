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
    /// Tipo de recurso que se puede pedir con una sala (proyector, catering...), con su descripción por idioma.
    /// </summary>
    public partial class TIPO_RECURSO
    {
        private readonly EntitySet<TIPO_RECURSO_IDIOMA> _TIPO_RECURSO_IDIOMA = new EntitySet<TIPO_RECURSO_IDIOMA>();

        public int ID_TIPO_RECURSO { get; set; }
        /// <summary>Descripción por defecto (la del primer idioma).</summary>
        public string DESC_TIPO_RECURSO { get; set; }
        public bool BAJA { get; set; }

        /// <summary>Descripciones por idioma (se guardan con el tipo de recurso).</summary>
        public EntitySet<TIPO_RECURSO_IDIOMA> TIPO_RECURSO_IDIOMA
        {
            get { return _TIPO_RECURSO_IDIOMA; }
            set { _TIPO_RECURSO_IDIOMA.Assign(value); }
        }

        /// <summary>
        /// Tipo de recurso nuevo (ID 0).
        /// </summary>
        public TIPO_RECURSO()
        {
        }

        /// <summary>
        /// Carga el tipo de recurso con sus descripciones por idioma (cada una con su IDIOMA).
        /// </summary>
        public TIPO_RECURSO(int idTipoRecurso)
        {
            ID_TIPO_RECURSO = idTipoRecurso;
            using (IDbConnection c = Datos.Conexion())
            {
                TIPO_RECURSO leido = c.QueryFirstOrDefault<TIPO_RECURSO>(
                    "SELECT * FROM TIPO_RECURSO WHERE ID_TIPO_RECURSO = @idTipoRecurso", new { idTipoRecurso });
                if (leido != null)
                {
                    Datos.Copiar(leido, this);
                    Dictionary<int, IDIOMA> idiomas = c.Query<IDIOMA>("SELECT * FROM IDIOMA").ToDictionary(i => i.ID_IDIOMA);
                    foreach (TIPO_RECURSO_IDIOMA d in c.Query<TIPO_RECURSO_IDIOMA>(
                        "SELECT * FROM TIPO_RECURSO_IDIOMA WHERE ID_TIPO_RECURSO = @idTipoRecurso ORDER BY ID_IDIOMA", new { idTipoRecurso }))
                    {
                        d.IDIOMA = idiomas[d.ID_IDIOMA];
                        TIPO_RECURSO_IDIOMA.Add(d);
                    }
                }
            }
        }

        /// <summary>
        /// Fila de la búsqueda de tipos de recurso.
        /// </summary>
        public class FILA_BUSQUEDA
        {
            public int Codigo { get; set; }
            public string Descripcion { get; set; }
            public bool Baja { get; set; }
        }

        #region "Métodos"

        // Descripción en el idioma pedido o, si falta, la por defecto.
        private const string SelectDescripcion =
            @"SELECT T.ID_TIPO_RECURSO AS Codigo, COALESCE(NULLIF(I.DESC_TIPO_RECURSO, ''), T.DESC_TIPO_RECURSO) AS Descripcion, T.BAJA AS Baja
              FROM TIPO_RECURSO T LEFT JOIN TIPO_RECURSO_IDIOMA I ON I.ID_TIPO_RECURSO = T.ID_TIPO_RECURSO AND I.ID_IDIOMA = @idIdioma ";

        /// <summary>
        /// Búsqueda de tipos de recurso por descripción (en el idioma indicado) y baja, ordenada por "Campo asc|desc".
        /// </summary>
        public static ResultadoBusqueda<FILA_BUSQUEDA> Listar(string descripcion, bool baja, int idIdioma, string orderBy)
        {
            List<FILA_BUSQUEDA> filas = Datos.Lista<FILA_BUSQUEDA>(
                "SELECT * FROM (" + SelectDescripcion + "WHERE T.BAJA = @baja) F WHERE Descripcion ILIKE '%' || COALESCE(@descripcion, '') || '%'",
                new { descripcion, baja, idIdioma });
            return new ResultadoBusqueda<FILA_BUSQUEDA>(filas.AsQueryable().OrderBy(orderBy));
        }

        /// <summary>
        /// Tipos de recurso de alta con su descripción en el idioma (campos Codigo / Descripcion).
        /// </summary>
        public static List<CodigoDescripcion> Listar_LeftJoin(int idIdioma)
        {
            return Datos.Lista<CodigoDescripcion>(SelectDescripcion + "WHERE NOT T.BAJA ORDER BY 2", new { idIdioma });
        }

        /// <summary>
        /// Tipos de recurso de alta que ofrece la sala, con su descripción en el idioma (campos Codigo / Descripcion).
        /// </summary>
        public static List<CodigoDescripcion> Listar_LeftJoin(int idIdioma, int idSala)
        {
            return Datos.Lista<CodigoDescripcion>(
                SelectDescripcion + "JOIN SALA_TIPO_RECURSO S ON S.ID_TIPO_RECURSO = T.ID_TIPO_RECURSO AND S.ID_SALA = @idSala WHERE NOT T.BAJA ORDER BY 2",
                new { idIdioma, idSala });
        }

        /// <summary>
        /// Alta o modificación del tipo de recurso con sus descripciones por idioma.
        /// </summary>
        public void Guardar()
        {
            Datos.Validar((!string.IsNullOrWhiteSpace(DESC_TIPO_RECURSO), "La descripción es obligatoria"));
            using (IDbConnection c = Datos.Conexion())
            using (IDbTransaction t = c.BeginTransaction())
            {
                Datos.Guardar(c, this, "ID_TIPO_RECURSO");
                c.Execute("DELETE FROM TIPO_RECURSO_IDIOMA WHERE ID_TIPO_RECURSO = @ID_TIPO_RECURSO", new { ID_TIPO_RECURSO });
                foreach (TIPO_RECURSO_IDIOMA d in TIPO_RECURSO_IDIOMA)
                {
                    d.ID_TIPO_RECURSO = ID_TIPO_RECURSO;
                    Datos.Insertar(c, d);
                }
                t.Commit();
            }
        }

        /// <summary>
        /// Indica si el tipo de recurso está asignado a alguna sala o reserva.
        /// </summary>
        public bool ExisteRelacion()
        {
            return Datos.Lista<bool>(
                @"SELECT EXISTS (SELECT 1 FROM SALA_TIPO_RECURSO WHERE ID_TIPO_RECURSO = @ID_TIPO_RECURSO)
                      OR EXISTS (SELECT 1 FROM RESERVA_TIPO_RECURSO WHERE ID_TIPO_RECURSO = @ID_TIPO_RECURSO)
                      OR EXISTS (SELECT 1 FROM RESERVA_REPETICION_TIPO_RECURSO WHERE ID_TIPO_RECURSO = @ID_TIPO_RECURSO)",
                new { ID_TIPO_RECURSO })[0];
        }

        /// <summary>
        /// Elimina el tipo de recurso; si está en uso lo da de baja (BAJA = true) en lugar de borrarlo.
        /// </summary>
        public void Borrar()
        {
            if (ExisteRelacion())
            {
                Datos.Ejecutar("UPDATE TIPO_RECURSO SET BAJA = true WHERE ID_TIPO_RECURSO = @ID_TIPO_RECURSO", new { ID_TIPO_RECURSO });
                BAJA = true;
            }
            else
            {
                Datos.Ejecutar("DELETE FROM TIPO_RECURSO WHERE ID_TIPO_RECURSO = @ID_TIPO_RECURSO", new { ID_TIPO_RECURSO });
            }
        }

        #endregion
    }

    /// <summary>
    /// Descripción de un tipo de recurso en un idioma.
    /// </summary>
    public partial class TIPO_RECURSO_IDIOMA
    {
        private IDIOMA _IDIOMA;

        public int ID_TIPO_RECURSO { get; set; }
        public int ID_IDIOMA { get; set; }
        public string DESC_TIPO_RECURSO { get; set; }

        /// <summary>Idioma; al asignarlo se actualiza ID_IDIOMA. Su DESC_IDIOMA es clave de recurso.</summary>
        public IDIOMA IDIOMA
        {
            get { return _IDIOMA; }
            set { _IDIOMA = value; ID_IDIOMA = value == null ? 0 : value.ID_IDIOMA; }
        }
    }
}
