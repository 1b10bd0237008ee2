namespace RALVAVEX.GRSalas.BC.Servicios
{
    /// <summary>
    /// Servicio del directorio corporativo de personal. La clase que lo implementa se indica en la clave
    /// "Servicio" de AppSettings y se instancia dinámicamente.
    /// </summary>
    public interface IServicios
    {
        /// <summary>
        /// Busca las personas del directorio. idEmpresa vacío busca en todas las empresas; los nombres vacíos no filtran.
        /// email es el del usuario que consulta, al que pertenece el token.
        /// </summary>
        DatoPersona[] BuscaPersonas(string token, string idEmpresa, string nombre, string apellido1, string apellido2,
            string dato1, string dato2, string dato3, string dato4, string email);

        /// <summary>
        /// Inicia la sesión corporativa del usuario y devuelve su token ("" si el directorio no lo conoce).
        /// </summary>
        string IniciaSesion(string email);

        /// <summary>
        /// Países a los que tiene acceso el usuario del token.
        /// </summary>
        DatoPais[] BuscaPaises(string token);
    }
}
