// Stand-in de Ralsara.ExceptionManagement (librería compartida del fabricante, no disponible): solo lo que llama GRSalas.
using System;

namespace Ralsara.ExceptionManagement
{
    /// <summary>
    /// Error de negocio: su mensaje se muestra al usuario.
    /// </summary>
    public class BusinessException : Exception
    {
        public BusinessException(string mensaje) : base(mensaje) { }
    }
}
