using System.Collections.Generic;
using System.Data;
using Dapper;
using RALVAVEX.GRSalas.BC.DAC;

namespace RALVAVEX.GRSalas.BC
{
    /// <summary>
    /// Idioma de la aplicación (cultura y descripción, que también es clave de recurso).
    /// </summary>
    public partial class IDIOMA
    {
        public int ID_IDIOMA { get; set; }
        /// <summary>Cultura, p. ej. "es-ES".</summary>
        public string COD_IDIOMA { get; set; }
        public string DESC_IDIOMA { get; set; }

        /// <summary>
        /// Idioma vacío (ID 0).
        /// </summary>
        public IDIOMA()
        {
        }

        /// <summary>
        /// Carga el idioma de la cultura indicada (ID 0 si no existe).
        /// </summary>
        public IDIOMA(string cultura)
        {
            COD_IDIOMA = cultura;
            using (IDbConnection c = Datos.Conexion())
            {
                IDIOMA leido = c.QueryFirstOrDefault<IDIOMA>("SELECT * FROM IDIOMA WHERE COD_IDIOMA = @cultura", new { cultura });
                if (leido != null)
                {
                    Datos.Copiar(leido, this);
                }
            }
        }

        #region "Métodos"

        /// <summary>
        /// Idiomas ordenados por descripción (campos ID_IDIOMA / DESC_IDIOMA).
        /// </summary>
        public static List<IDIOMA> Lista()
        {
            return Datos.Lista<IDIOMA>("SELECT * FROM IDIOMA ORDER BY DESC_IDIOMA");
        }

        /// <summary>
        /// Idiomas ordenados por identificador.
        /// </summary>
        public static List<IDIOMA> ListaByID()
        {
            return Datos.Lista<IDIOMA>("SELECT * FROM IDIOMA ORDER BY ID_IDIOMA");
        }

        #endregion
    }

    /// <summary>
    /// Zona horaria de un edificio.
    /// </summary>
    public partial class TIME_ZONE
    {
        public int ID_TIME_ZONE { get; set; }
        public string DESC_TIME_ZONE { get; set; }

        #region "Métodos"

        /// <summary>
        /// Zonas horarias como Codigo / Descripcion.
        /// </summary>
        public static List<CodigoDescripcion> Listar()
        {
            return Datos.Lista<CodigoDescripcion>(
                "SELECT ID_TIME_ZONE AS Codigo, DESC_TIME_ZONE AS Descripcion FROM TIME_ZONE ORDER BY ID_TIME_ZONE");
        }

        /// <summary>
        /// Zonas horarias (campos ID_TIME_ZONE / DESC_TIME_ZONE).
        /// </summary>
        public static List<TIME_ZONE> Lista()
        {
            return Datos.Lista<TIME_ZONE>("SELECT * FROM TIME_ZONE ORDER BY ID_TIME_ZONE");
        }

        #endregion
    }
}
