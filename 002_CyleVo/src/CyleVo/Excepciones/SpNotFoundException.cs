using System;

namespace CyleVo.Excepciones
{
    /// <summary>
    /// Excepción personalizada que indica que un procedimiento almacenado (SP) no fue encontrado.
    /// </summary>
    public class SpNotFoundException : Exception
    {
        /// <summary>
        /// Without arguments, a fixed message is used; otherwise the caller's text.
        /// </summary>
        public SpNotFoundException() : base("El procedimiento almacenado no fue encontrado.") { }
        public SpNotFoundException(string message) : base(message) { }
    }
}
