using System;
using System.Collections.Generic;
using Npgsql;
using RALVAVEX.GRSalas.BC.DAC;

namespace RALVAVEX.GRSalas.BC
{
    /// <summary>
    /// Contexto de datos de GRSalas sobre PostgreSQL (sustituye al DataContext de LINQ to SQL).
    /// Cada tabla se lee completa, con sus relaciones, la primera vez que se pide.
    /// </summary>
    public class DataLinqDataContext : IDisposable
    {
        private readonly string cadenaConexion;
        private List<SALA> salas;
        private List<EDIFICIO> edificios;

        /// <summary>
        /// Crea el contexto con la cadena de conexión indicada.
        /// </summary>
        public DataLinqDataContext(string connectionString)
        {
            cadenaConexion = connectionString;
        }

        /// <summary>
        /// Salas, con su edificio (y zona horaria) y sus tipos de recurso.
        /// </summary>
        public List<SALA> SALA
        {
            get
            {
                if (salas == null)
                {
                    using (NpgsqlConnection c = Datos.Conexion(cadenaConexion))
                    {
                        salas = BC.SALA.Cargar(c, "ORDER BY DESC_SALA", null);
                    }
                }
                return salas;
            }
        }

        /// <summary>
        /// Edificios, con su zona horaria, ordenados por nombre.
        /// </summary>
        public List<EDIFICIO> EDIFICIO
        {
            get
            {
                if (edificios == null)
                {
                    using (NpgsqlConnection c = Datos.Conexion(cadenaConexion))
                    {
                        edificios = BC.EDIFICIO.Cargar(c, "ORDER BY DESC_EDIFICIO", null);
                    }
                }
                return edificios;
            }
        }

        /// <summary>
        /// Nada que liberar: cada lectura abre y cierra su conexión.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
