using System.Data;
using System.Linq;
using Dapper;
using RALVAVEX.GRSalas.BC.DAC;

namespace RALVAVEX.GRSalas.BC
{
    /// <summary>
    /// Preferencias de un usuario (por e-mail): edificio, sala, zona horaria e idioma por defecto.
    /// Los ID a 0 se guardan como "sin valor".
    /// </summary>
    public partial class PREFERENCIAS
    {
        private EDIFICIO _EDIFICIO;
        private SALA _SALA;
        private TIME_ZONE _TIME_ZONE;
        private IDIOMA _IDIOMA;

        public string EMAIL_USUARIO { get; set; }
        public int ID_EDIFICIO { get; set; }
        public int ID_SALA { get; set; }
        public int ID_TIME_ZONE { get; set; }
        public int ID_IDIOMA { get; set; }

        /// <summary>Edificio; al asignarlo se actualiza ID_EDIFICIO.</summary>
        public EDIFICIO EDIFICIO
        {
            get { return _EDIFICIO; }
            set { _EDIFICIO = value; ID_EDIFICIO = value == null ? 0 : value.ID_EDIFICIO; }
        }

        /// <summary>Sala; al asignarla se actualiza ID_SALA.</summary>
        public SALA SALA
        {
            get { return _SALA; }
            set { _SALA = value; ID_SALA = value == null ? 0 : value.ID_SALA; }
        }

        /// <summary>Zona horaria; al asignarla se actualiza ID_TIME_ZONE.</summary>
        public TIME_ZONE TIME_ZONE
        {
            get { return _TIME_ZONE; }
            set { _TIME_ZONE = value; ID_TIME_ZONE = value == null ? 0 : value.ID_TIME_ZONE; }
        }

        /// <summary>Idioma; al asignarlo se actualiza ID_IDIOMA.</summary>
        public IDIOMA IDIOMA
        {
            get { return _IDIOMA; }
            set { _IDIOMA = value; ID_IDIOMA = value == null ? 0 : value.ID_IDIOMA; }
        }

        /// <summary>
        /// Preferencias vacías.
        /// </summary>
        public PREFERENCIAS()
        {
        }

        /// <summary>
        /// Carga las preferencias del usuario con sus referencias; si no tiene, quedan vacías (EMAIL_USUARIO nulo).
        /// </summary>
        public PREFERENCIAS(string emailUsuario)
        {
            using (IDbConnection c = Datos.Conexion())
            {
                PREFERENCIAS leidas = c.QueryFirstOrDefault<PREFERENCIAS>(
                    "SELECT * FROM PREFERENCIAS WHERE LOWER(EMAIL_USUARIO) = LOWER(@emailUsuario)", new { emailUsuario });
                if (leidas == null)
                {
                    return;
                }
                EMAIL_USUARIO = leidas.EMAIL_USUARIO;
                EDIFICIO = BC.EDIFICIO.Cargar(c, "WHERE ID_EDIFICIO = @ID_EDIFICIO", leidas).FirstOrDefault();
                SALA = BC.SALA.Cargar(c, "WHERE ID_SALA = @ID_SALA", leidas).FirstOrDefault();
                TIME_ZONE = c.QueryFirstOrDefault<TIME_ZONE>("SELECT * FROM TIME_ZONE WHERE ID_TIME_ZONE = @ID_TIME_ZONE", leidas);
                IDIOMA = c.QueryFirstOrDefault<IDIOMA>("SELECT * FROM IDIOMA WHERE ID_IDIOMA = @ID_IDIOMA", leidas);
            }
        }

        #region "Métodos"

        /// <summary>
        /// Guarda (alta o modificación) las preferencias del usuario EMAIL_USUARIO; el edificio es obligatorio.
        /// </summary>
        public void Guardar()
        {
            Datos.Validar((ID_EDIFICIO > 0, "El edificio es obligatorio"));
            Datos.Ejecutar(
                @"INSERT INTO PREFERENCIAS (EMAIL_USUARIO, ID_EDIFICIO, ID_SALA, ID_TIME_ZONE, ID_IDIOMA)
                  VALUES (@EMAIL_USUARIO, NULLIF(@ID_EDIFICIO, 0), NULLIF(@ID_SALA, 0), NULLIF(@ID_TIME_ZONE, 0), NULLIF(@ID_IDIOMA, 0))
                  ON CONFLICT (EMAIL_USUARIO) DO UPDATE SET ID_EDIFICIO = EXCLUDED.ID_EDIFICIO, ID_SALA = EXCLUDED.ID_SALA,
                      ID_TIME_ZONE = EXCLUDED.ID_TIME_ZONE, ID_IDIOMA = EXCLUDED.ID_IDIOMA",
                new { EMAIL_USUARIO, ID_EDIFICIO, ID_SALA, ID_TIME_ZONE, ID_IDIOMA });
        }

        /// <summary>
        /// Elimina las preferencias del usuario EMAIL_USUARIO.
        /// </summary>
        public void Borrar()
        {
            Datos.Ejecutar("DELETE FROM PREFERENCIAS WHERE EMAIL_USUARIO = @EMAIL_USUARIO", new { EMAIL_USUARIO });
        }

        #endregion
    }
}
