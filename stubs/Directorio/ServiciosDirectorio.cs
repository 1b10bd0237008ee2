// Stand-in del directorio corporativo de personal y de su inicio de sesión (servicios externos que no se reconstruyen):
// lee personas, puestos y países de personas.xml, junto a la DLL, y filtra por los argumentos que recibe.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RALVAVEX.GRSalas.BC;
using RALVAVEX.GRSalas.BC.Servicios;

namespace RALVAVEX.GRSalas.FC
{
    public class ServiciosDirectorio : IServicios
    {
        private static readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();

        private static XElement Datos()
        {
            string dir = AppDomain.CurrentDomain.RelativeSearchPath ?? AppDomain.CurrentDomain.BaseDirectory;
            return XElement.Load(Path.Combine(dir, "personas.xml"));
        }

        public string IniciaSesion(string email)
        {
            if (!Datos().Elements("persona").Any(p => string.Equals((string)p.Attribute("email"), email, StringComparison.OrdinalIgnoreCase)))
                return string.Empty;
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = email.ToLowerInvariant();
            return token;
        }

        public DatoPais[] BuscaPaises(string token)
        {
            return Datos().Elements("pais")
                .Select(p => new DatoPais { ID_PAIS = (int)p.Attribute("id"), DESC_PAIS = (string)p.Attribute("nombre") }).ToArray();
        }

        public DatoPersona[] BuscaPersonas(string token, string idEmpresa, string nombre, string apellido1, string apellido2,
            string dato1, string dato2, string dato3, string dato4, string email)
        {
            string propietario;
            if (!tokens.TryGetValue(token ?? "", out propietario) || !string.Equals(propietario, email, StringComparison.OrdinalIgnoreCase))
                return null;
            Func<XElement, string, string, bool> contiene = (p, atributo, valor) =>
                string.IsNullOrEmpty(valor) || ((string)p.Attribute(atributo) ?? "").IndexOf(valor, StringComparison.OrdinalIgnoreCase) >= 0;
            return Datos().Elements("persona")
                .Where(p => string.IsNullOrEmpty(idEmpresa) || p.Elements("puesto").Any(e => (string)e.Attribute("empresa") == idEmpresa))
                .Where(p => contiene(p, "nombre", nombre) && contiene(p, "apellido1", apellido1) && contiene(p, "apellido2", apellido2))
                .Select(p => new DatoPersona
                {
                    ID_PERSONA = (int)p.Attribute("id"),
                    NOMBRE = (string)p.Attribute("nombre"),
                    APELLIDO1 = (string)p.Attribute("apellido1"),
                    APELLIDO2 = (string)p.Attribute("apellido2"),
                    EMAIL = (string)p.Attribute("email"),
                    PERSONA_PUESTO = p.Elements("puesto").Select(e => new DatoPersonaPuesto { ID_EMPRESA = (int)e.Attribute("empresa") }).ToArray()
                }).ToArray();
        }
    }
}
