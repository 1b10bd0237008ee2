/*
 * Reads and writes application users in the USUARIO table through Dapper and the Datos helper. The
 * id constructor loads a row and copies it onto the new instance. Listar filters in SQL, then
 * sorts in memory with Dynamic LINQ using the caller's orderBy string. ListarParaBusquedas returns
 * active users in the DatoPersona shape used for directory people. Guardar checks the required
 * fields and then e-mail uniqueness before handing the row to Datos.Guardar with ID_USUARIO as the
 * key column.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Dynamic;
using Dapper;
using RALVAVEX.GRSalas.BC.DAC;

namespace RALVAVEX.GRSalas.BC
{
    /// <summary>
    /// Usuario de la aplicación.
    /// </summary>
    public partial class USUARIO
    {
        public int ID_USUARIO { get; set; }
        public string NOMBRE { get; set; }
        public string APELLIDO1 { get; set; }
        public string APELLIDO2 { get; set; }
        public string EMAIL { get; set; }
        public bool ACTIVO { get; set; }
        public string OBSERVACIONES { get; set; }

        /// <summary>
        /// Usuario nuevo (ID 0).
        /// </summary>
        public USUARIO()
        {
        }

        /// <summary>
        /// Carga el usuario indicado.
        /// </summary>
        public USUARIO(int idUsuario)
        {
            ID_USUARIO = idUsuario;
            using (IDbConnection c = Datos.Conexion())
            {
                // QueryFirstOrDefault gives null when no row matches; the instance then keeps only
                // the requested ID_USUARIO and default values in every other field.
                USUARIO leido = c.QueryFirstOrDefault<USUARIO>("SELECT * FROM USUARIO WHERE ID_USUARIO = @idUsuario", new { idUsuario });
                if (leido != null)
                {
                    Datos.Copiar(leido, this);
                }
            }
        }

        /// <summary>
        /// Fila de la búsqueda de usuarios.
        /// </summary>
        public class FILA_BUSQUEDA
        {
            public int Codigo { get; set; }
            /// <summary>Nombre y apellidos.</summary>
            public string Descripcion { get; set; }
            public string Nombre { get; set; }
            public string Apellidos { get; set; }
            public string Email { get; set; }
            public bool Activo { get; set; }
        }

        #region "Métodos"

        /// <summary>
        /// Usuario activo con ese e-mail (sin distinguir mayúsculas) o null.
        /// </summary>
        public static USUARIO BuscarPorEmail(string email)
        {
            return Datos.Lista<USUARIO>("SELECT * FROM USUARIO WHERE ACTIVO AND LOWER(EMAIL) = LOWER(@email) ORDER BY ID_USUARIO",
                                        new { email }).FirstOrDefault();
        }

        /// <summary>
        /// Búsqueda de usuarios por nombre, apellidos, e-mail y activo, ordenada por "Campo asc|desc".
        /// </summary>
        public static ResultadoBusqueda<FILA_BUSQUEDA> Listar(string nombre, string apellidos, string email, bool activo, string orderBy)
        {
            // COALESCE turns a null filter into '', so the pattern becomes '%%' and matches any
            // non-null value; a user whose NOMBRE or EMAIL is NULL is excluded even then. Activo
            // is an exact match, so activo = false lists only inactive users.
            List<FILA_BUSQUEDA> filas = Datos.Lista<FILA_BUSQUEDA>(
                @"SELECT * FROM (SELECT ID_USUARIO AS Codigo, CONCAT_WS(' ', NOMBRE, APELLIDO1, APELLIDO2) AS Descripcion, NOMBRE AS Nombre,
                                        CONCAT_WS(' ', APELLIDO1, APELLIDO2) AS Apellidos, EMAIL AS Email, ACTIVO AS Activo
                                 FROM USUARIO) U
                  WHERE Activo = @activo AND Nombre ILIKE '%' || COALESCE(@nombre, '') || '%'
                    AND Apellidos ILIKE '%' || COALESCE(@apellidos, '') || '%' AND Email ILIKE '%' || COALESCE(@email, '') || '%'",
                new { nombre, apellidos, email, activo });
            // The orderBy text, such as "Descripcion desc", must name a FILA_BUSQUEDA property,
            // because Dynamic LINQ resolves it against these rows after the query.
            return new ResultadoBusqueda<FILA_BUSQUEDA>(filas.AsQueryable().OrderBy(orderBy));
        }

        /// <summary>
        /// Usuarios activos como personas del directorio (ID_PERSONA = ID_USUARIO), por nombre.
        /// </summary>
        public static List<DatoPersona> ListarParaBusquedas()
        {
            // Missing surnames come back as '' rather than null; PERSONA_PUESTO has no matching
            // column and keeps its empty default array.
            return Datos.Lista<DatoPersona>(
                @"SELECT ID_USUARIO AS ID_PERSONA, NOMBRE, COALESCE(APELLIDO1, '') AS APELLIDO1, COALESCE(APELLIDO2, '') AS APELLIDO2, EMAIL
                  FROM USUARIO WHERE ACTIVO ORDER BY NOMBRE, APELLIDO1, APELLIDO2");
        }

        /// <summary>
        /// Alta o modificación del usuario (el e-mail no puede repetirse).
        /// </summary>
        public void Guardar()
        {
            // Both required-field checks run before any connection is opened.
            Datos.Validar((!string.IsNullOrWhiteSpace(NOMBRE), "El nombre es obligatorio"),
                          (!string.IsNullOrWhiteSpace(EMAIL), "El e-mail es obligatorio"));
            using (IDbConnection c = Datos.Conexion())
            {
                // ID_USUARIO <> @ID_USUARIO lets a user keep their own e-mail when saved again; a
                // new user (ID 0) is compared with every row that has a different id.
                Datos.Validar((!c.ExecuteScalar<bool>("SELECT EXISTS (SELECT 1 FROM USUARIO WHERE LOWER(EMAIL) = LOWER(@EMAIL) AND ID_USUARIO <> @ID_USUARIO)",
                                                      new { EMAIL, ID_USUARIO }), "Ya existe un usuario con ese e-mail"));
                Datos.Guardar(c, this, "ID_USUARIO");
            }
        }

        /// <summary>
        /// Elimina el usuario.
        /// </summary>
        public void Borrar()
        {
            Datos.Ejecutar("DELETE FROM USUARIO WHERE ID_USUARIO = @ID_USUARIO", new { ID_USUARIO });
        }

        #endregion
    }
}
