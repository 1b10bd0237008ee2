// Stand-in de Ralsara.LOG (librería compartida del fabricante, no disponible): escribe cada entrada en un fichero de texto,
// App_Data/Log/<aplicación>.log bajo la carpeta de la aplicación.
using System;
using System.IO;

namespace Ralsara.LOG
{
    public enum LogType { Error }

    /// <summary>
    /// Entrada del log: el constructor la escribe.
    /// </summary>
    public class LogEntry
    {
        public LogEntry(LogType tipo, string aplicacion, string origen, string destino, string usuario, string mensaje)
        {
            string carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Log");
            Directory.CreateDirectory(carpeta);
            string linea = string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), tipo, origen, destino, usuario,
                (mensaje ?? "").Replace(Environment.NewLine, " | "));
            lock (typeof(LogEntry))
            {
                File.AppendAllText(Path.Combine(carpeta, aplicacion + ".log"), linea + Environment.NewLine);
            }
        }
    }
}
