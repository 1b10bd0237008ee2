namespace RALVAVEX.GRSalas.BC
{
    /// <summary>
    /// Criterios de la búsqueda de usuarios guardados en Session "FiltroAnterior".
    /// </summary>
    public class FiltroUsuario
    {
        public string NOMBRE { get; set; }
        public string APELLIDOS { get; set; }
        public string EMAIL { get; set; }
        public bool? ACTIVO { get; set; }
        public string OrderColumn { get; set; }
        public string OrderDirection { get; set; }
        public int PageIndex { get; set; }
    }

    /// <summary>
    /// Criterios de la búsqueda de tipos de recurso (ACTIVO guarda la casilla de baja).
    /// </summary>
    public class FiltroTipoRecurso
    {
        public string DESCRIPCION { get; set; }
        public bool? ACTIVO { get; set; }
        public string OrderColumn { get; set; }
        public string OrderDirection { get; set; }
        public int PageIndex { get; set; }
    }

    /// <summary>
    /// Criterios de la búsqueda de edificios.
    /// </summary>
    public class FiltroEdificio
    {
        public string NOMBRE { get; set; }
        public bool? BAJA { get; set; }
        public int? ID_PAIS { get; set; }
        public int? ID_ZONA_HORARIA { get; set; }
        public string OrderColumn { get; set; }
        public string OrderDirection { get; set; }
        public int PageIndex { get; set; }
    }

    /// <summary>
    /// Criterios de la búsqueda de salas.
    /// </summary>
    public class FiltroSala
    {
        public string NOMBRE_SALA { get; set; }
        public int? ID_PAIS { get; set; }
        public int? ID_EDIFICIO { get; set; }
        public int? ID_TIPO_RECURSO { get; set; }
        public string ID_TIPO_SALA { get; set; }
        public string ID_VIDEO_AUDIOVISUAL { get; set; }
        public bool BAJA { get; set; }
        public string OrderColumn { get; set; }
        public string OrderDirection { get; set; }
        public int PageIndex { get; set; }
    }
}
