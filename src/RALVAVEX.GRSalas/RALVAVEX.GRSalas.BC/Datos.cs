using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Dapper;
using Npgsql;
using Ralsara.ExceptionManagement;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("RALVAVEX.GRSalas.Tests")]

namespace RALVAVEX.GRSalas.BC.DAC
{
    /// <summary>
    /// Acceso a datos común de las entidades: conexión "conex" y altas/modificaciones genéricas con Dapper.
    /// Las columnas de una entidad son sus propiedades públicas de lectura/escritura de tipo simple; la tabla se llama como la clase.
    /// </summary>
    internal static class Datos
    {
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> columnas = new ConcurrentDictionary<Type, PropertyInfo[]>();

        private static readonly Dictionary<Type, DbType> tipos = new Dictionary<Type, DbType>
        {
            { typeof(int), DbType.Int32 }, { typeof(string), DbType.String }, { typeof(char), DbType.String },
            { typeof(bool), DbType.Boolean }, { typeof(DateTime), DbType.DateTime }, { typeof(TimeSpan), DbType.Time },
            { typeof(System.Data.Linq.Binary), DbType.Binary }, { typeof(byte[]), DbType.Binary }
        };

        #region "Métodos"

        /// <summary>
        /// Abre una conexión con la cadena indicada o, si no se indica, con la cadena "conex" de la configuración.
        /// </summary>
        internal static NpgsqlConnection Conexion(string cadena = null)
        {
            NpgsqlConnection conexion = new NpgsqlConnection(cadena ?? ConfigurationManager.ConnectionStrings["conex"].ConnectionString);
            conexion.Open();
            return conexion;
        }

        /// <summary>
        /// Ejecuta una consulta en una conexión nueva y devuelve la lista de filas.
        /// </summary>
        internal static List<T> Lista<T>(string sql, object parametros = null)
        {
            using (IDbConnection c = Conexion())
            {
                return c.Query<T>(sql, parametros).AsList();
            }
        }

        /// <summary>
        /// Ejecuta una orden en una conexión nueva y devuelve el número de filas afectadas.
        /// </summary>
        internal static int Ejecutar(string sql, object parametros = null)
        {
            using (IDbConnection c = Conexion())
            {
                return c.Execute(sql, parametros);
            }
        }

        /// <summary>
        /// Columnas de la entidad: propiedades públicas de lectura/escritura de tipo simple.
        /// </summary>
        internal static PropertyInfo[] Columnas(Type tipo)
        {
            return columnas.GetOrAdd(tipo, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                            && tipos.ContainsKey(Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType))
                .ToArray());
        }

        /// <summary>
        /// Inserta la entidad en su tabla. Si se indica la columna serial, no se envía y se recoge el valor generado.
        /// Las filas ya existentes (misma clave) se ignoran.
        /// </summary>
        internal static void Insertar(IDbConnection c, object entidad, string serial = null)
        {
            PropertyInfo[] cols = Columnas(entidad.GetType()).Where(p => p.Name != serial).ToArray();
            string sql = "INSERT INTO " + entidad.GetType().Name + " (" + string.Join(", ", cols.Select(p => p.Name))
                       + ") VALUES (" + string.Join(", ", cols.Select(p => "@" + p.Name)) + ")";
            if (serial == null)
            {
                c.Execute(sql + " ON CONFLICT DO NOTHING", Parametros(entidad, cols));
            }
            else
            {
                int id = c.ExecuteScalar<int>(sql + " RETURNING " + serial, Parametros(entidad, cols));
                entidad.GetType().GetProperty(serial).SetValue(entidad, id);
            }
        }

        /// <summary>
        /// Alta de la entidad si su clave serial vale 0; si no, modificación.
        /// </summary>
        internal static void Guardar(IDbConnection c, object entidad, string serial)
        {
            if ((int)entidad.GetType().GetProperty(serial).GetValue(entidad) == 0)
            {
                Insertar(c, entidad, serial);
            }
            else
            {
                Actualizar(c, entidad, serial);
            }
        }

        /// <summary>
        /// Actualiza todas las columnas de la entidad salvo las de la clave.
        /// </summary>
        internal static void Actualizar(IDbConnection c, object entidad, params string[] claves)
        {
            PropertyInfo[] cols = Columnas(entidad.GetType());
            string sql = "UPDATE " + entidad.GetType().Name + " SET "
                       + string.Join(", ", cols.Where(p => !claves.Contains(p.Name)).Select(p => p.Name + " = @" + p.Name))
                       + " WHERE " + string.Join(" AND ", claves.Select(k => k + " = @" + k));
            c.Execute(sql, Parametros(entidad, cols));
        }

        /// <summary>
        /// Copia en destino las propiedades públicas de lectura/escritura de origen (para los constructores por clave).
        /// </summary>
        internal static void Copiar<T>(T origen, T destino)
        {
            foreach (PropertyInfo p in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                {
                    p.SetValue(destino, p.GetValue(origen));
                }
            }
        }

        /// <summary>
        /// Lanza BusinessException con los mensajes de las condiciones que no se cumplen, como elementos de lista HTML.
        /// </summary>
        internal static void Validar(params (bool cumple, string mensaje)[] reglas)
        {
            string errores = string.Concat(reglas.Where(r => !r.cumple).Select(r => "<LI>" + r.mensaje + "</LI>"));
            if (errores.Length > 0)
            {
                throw new BusinessException(errores);
            }
        }

        private static DynamicParameters Parametros(object entidad, IEnumerable<PropertyInfo> cols)
        {
            DynamicParameters parametros = new DynamicParameters();
            foreach (PropertyInfo p in cols)
            {
                object valor = p.GetValue(entidad);
                if (valor is char car)
                {
                    valor = car == '\0' ? null : car.ToString();
                }
                else if (valor is System.Data.Linq.Binary binario)
                {
                    valor = binario.ToArray();
                }
                parametros.Add(p.Name, valor, tipos[Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType]);
            }
            return parametros;
        }

        #endregion
    }
}

namespace RALVAVEX.GRSalas.BC
{
    /// <summary>
    /// Resultado de una búsqueda: lista (ICollection, para los GridView paginados) que también es IQueryable.
    /// </summary>
    public class ResultadoBusqueda<T> : List<T>, IQueryable<T>
    {
        private IQueryable<T> consulta;

        /// <summary>
        /// Crea el resultado con las filas indicadas.
        /// </summary>
        public ResultadoBusqueda(IEnumerable<T> filas) : base(filas)
        {
        }

        // Sobre una copia en array: un EnumerableQuery sobre la propia lista (que es IQueryable) se llama a sí mismo en Mono.
        private IQueryable<T> Consulta
        {
            get { return consulta ?? (consulta = new EnumerableQuery<T>(ToArray())); }
        }

        /// <summary>Tipo de las filas.</summary>
        public Type ElementType { get { return typeof(T); } }

        /// <summary>Expresión de la consulta sobre la lista.</summary>
        public Expression Expression { get { return Consulta.Expression; } }

        /// <summary>Proveedor LINQ en memoria.</summary>
        public IQueryProvider Provider { get { return Consulta.Provider; } }
    }

    /// <summary>
    /// Elemento de lista desplegable: Codigo / Descripcion.
    /// </summary>
    public class CodigoDescripcion
    {
        public int Codigo { get; set; }
        public string Descripcion { get; set; }
    }
}
