using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Dynamic;
using Dapper;
using RALVAVEX.GRSalas.BC.DAC;

namespace RALVAVEX.GRSalas.BC
{
    /// <summary>
    /// Edificio: agrupa salas de un país y fija su zona horaria.
    /// </summary>
    public partial class EDIFICIO
    {
        private TIME_ZONE _TIME_ZONE;

        public int ID_EDIFICIO { get; set; }
        public string DESC_EDIFICIO { get; set; }
        public string DIRECCION { get; set; }
        public bool BAJA { get; set; }
        /// <summary>País del directorio corporativo (DatoPais.ID_PAIS).</summary>
        public int ID_PAIS { get; set; }
        public int ID_TIME_ZONE { get; set; }
        public int? REPETICION_DIAS { get; set; }
        public int? REPETICION_VECES { get; set; }

        /// <summary>Zona horaria; al asignarla se actualiza ID_TIME_ZONE.</summary>
        public TIME_ZONE TIME_ZONE
        {
            get { return _TIME_ZONE; }
            set { _TIME_ZONE = value; ID_TIME_ZONE = value == null ? 0 : value.ID_TIME_ZONE; }
        }

        /// <summary>
        /// Edificio nuevo (ID 0).
        /// </summary>
        public EDIFICIO()
        {
        }

        /// <summary>
        /// Carga el edificio indicado con su zona horaria.
        /// </summary>
        public EDIFICIO(int idEdificio)
        {
            ID_EDIFICIO = idEdificio;
            using (IDbConnection c = Datos.Conexion())
            {
                EDIFICIO leido = Cargar(c, "WHERE ID_EDIFICIO = @idEdificio", new { idEdificio }).FirstOrDefault();
                if (leido != null)
                {
                    Datos.Copiar(leido, this);
                }
            }
        }

        /// <summary>
        /// Fila de la búsqueda de edificios.
        /// </summary>
        public class FILA_BUSQUEDA
        {
            public int Codigo { get; set; }
            public string Descripcion { get; set; }
            public string Direccion { get; set; }
            public int IdPais { get; set; }
            public string ZonaHoraria { get; set; }
            public bool Baja { get; set; }
        }

        #region "Métodos"

        /// <summary>
        /// Lee los edificios que cumplen el filtro SQL (WHERE/ORDER BY) con su zona horaria.
        /// </summary>
        internal static List<EDIFICIO> Cargar(IDbConnection c, string filtro, object parametros)
        {
            List<EDIFICIO> edificios = c.Query<EDIFICIO>("SELECT * FROM EDIFICIO " + filtro, parametros).AsList();
            Dictionary<int, TIME_ZONE> zonas = c.Query<TIME_ZONE>("SELECT * FROM TIME_ZONE").ToDictionary(z => z.ID_TIME_ZONE);
            foreach (EDIFICIO e in edificios)
            {
                e.TIME_ZONE = zonas[e.ID_TIME_ZONE];
            }
            return edificios;
        }

        /// <summary>
        /// Edificios de un país cuyo nombre contiene el texto, con BAJA igual a la indicada (campos ID_EDIFICIO / DESC_EDIFICIO).
        /// </summary>
        public static List<EDIFICIO> ListarEdificios(string nombre, bool baja, int idPais)
        {
            return ListarEdificios(nombre, baja, idPais, null);
        }

        /// <summary>
        /// Como ListarEdificios(nombre, baja, idPais), filtrando además por zona horaria si se indica.
        /// </summary>
        public static List<EDIFICIO> ListarEdificios(string nombre, bool baja, int idPais, int? idTimeZone)
        {
            using (IDbConnection c = Datos.Conexion())
            {
                return Cargar(c, @"WHERE ID_PAIS = @idPais AND BAJA = @baja AND DESC_EDIFICIO ILIKE '%' || COALESCE(@nombre, '') || '%'
                                   AND (@idTimeZone IS NULL OR ID_TIME_ZONE = @idTimeZone) ORDER BY DESC_EDIFICIO",
                              new { nombre, baja, idPais, idTimeZone });
            }
        }

        /// <summary>
        /// Búsqueda de edificios (idPais 0 o nulo: todos), ordenada por "Campo asc|desc".
        /// </summary>
        public static ResultadoBusqueda<FILA_BUSQUEDA> Listar(string nombre, bool baja, int? idPais, int? idTimeZone, string orderBy)
        {
            List<FILA_BUSQUEDA> filas = Datos.Lista<FILA_BUSQUEDA>(
                @"SELECT E.ID_EDIFICIO AS Codigo, E.DESC_EDIFICIO AS Descripcion, E.DIRECCION AS Direccion, E.ID_PAIS AS IdPais,
                         Z.DESC_TIME_ZONE AS ZonaHoraria, E.BAJA AS Baja
                  FROM EDIFICIO E JOIN TIME_ZONE Z ON Z.ID_TIME_ZONE = E.ID_TIME_ZONE
                  WHERE E.BAJA = @baja AND E.DESC_EDIFICIO ILIKE '%' || COALESCE(@nombre, '') || '%'
                    AND (COALESCE(@idPais, 0) <= 0 OR E.ID_PAIS = @idPais)
                    AND (@idTimeZone IS NULL OR E.ID_TIME_ZONE = @idTimeZone)",
                new { nombre, baja, idPais, idTimeZone });
            return new ResultadoBusqueda<FILA_BUSQUEDA>(filas.AsQueryable().OrderBy(orderBy));
        }

        /// <summary>
        /// Alta o modificación del edificio.
        /// </summary>
        public void Guardar()
        {
            Datos.Validar((!string.IsNullOrWhiteSpace(DESC_EDIFICIO), "El nombre del edificio es obligatorio"),
                          (ID_PAIS > 0, "El país es obligatorio"),
                          (ID_TIME_ZONE > 0, "La zona horaria es obligatoria"));
            using (IDbConnection c = Datos.Conexion())
            {
                Datos.Guardar(c, this, "ID_EDIFICIO");
            }
        }

        /// <summary>
        /// Indica si el edificio tiene salas.
        /// </summary>
        public bool ExisteRelaciones()
        {
            return Datos.Lista<bool>("SELECT EXISTS (SELECT 1 FROM SALA WHERE ID_EDIFICIO = @ID_EDIFICIO)", new { ID_EDIFICIO })[0];
        }

        /// <summary>
        /// Elimina el edificio; si tiene salas lo da de baja (BAJA = true) en lugar de borrarlo.
        /// </summary>
        public void Borrar()
        {
            if (ExisteRelaciones())
            {
                Datos.Ejecutar("UPDATE EDIFICIO SET BAJA = true WHERE ID_EDIFICIO = @ID_EDIFICIO", new { ID_EDIFICIO });
                BAJA = true;
            }
            else
            {
                Datos.Ejecutar("DELETE FROM EDIFICIO WHERE ID_EDIFICIO = @ID_EDIFICIO", new { ID_EDIFICIO });
            }
        }

        #endregion
    }
}
