namespace RALVAVEX.GRSalas.BC
{
    /// <summary>
    /// Persona del directorio corporativo (o usuario local con los mismos campos).
    /// </summary>
    public class DatoPersona
    {
        public int ID_PERSONA { get; set; }
        public string NOMBRE { get; set; }
        public string APELLIDO1 { get; set; }
        public string APELLIDO2 { get; set; }
        public string EMAIL { get; set; }
        public DatoPersonaPuesto[] PERSONA_PUESTO { get; set; } = new DatoPersonaPuesto[0];
    }

    /// <summary>
    /// Puesto de una persona en una empresa.
    /// </summary>
    public class DatoPersonaPuesto
    {
        public int ID_EMPRESA { get; set; }
    }

    /// <summary>
    /// País del directorio corporativo.
    /// </summary>
    public class DatoPais
    {
        public int ID_PAIS { get; set; }
        public string DESC_PAIS { get; set; }
    }
}
