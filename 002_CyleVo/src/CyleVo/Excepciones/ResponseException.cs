using System;

namespace CyleVo.Excepciones
{
    /// <summary>
    /// Excepción personalizada para errores en la respuesta.
    /// </summary>
    public class ResponseException : Exception
    {
        /// <summary>
        /// Without arguments, a fixed default message is passed to Exception.
        /// </summary>
        public ResponseException() : base("Ocurrió un error en la respuesta.") { }
        public ResponseException(string message) : base(message) { }
    }
}
