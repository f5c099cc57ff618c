/*
 * Holds the line-number helper used by the error log and the record that TiempoPeticion formats
 * into one request-log line.
 */
using System;

namespace CyleVo.Log
{
    public static class ExceptionHelper
    {
        public static int LineNumber(this Exception e)
        {
            int lineNumber = 0;
            try
            {
                lineNumber = Convert.ToInt32(e.StackTrace.Substring(e.StackTrace.LastIndexOf(' ')));
            }
            catch
            {
            }
            return lineNumber;
        }
    }

    public class FilaLogPeticion
    {
        public string Controlador { get; set; } = "";
        public string Vista { get; set; } = "";
        public string SP { get; set; } = "";
        public string Tiempo { get; set; } = "";
        public string IdUsuario { get; set; } = "";
        /// <summary>
        /// Set only on success lines. GenerarLinea does not print it.
        /// </summary>
        public string Momento { get; set; }
        public string Estatus { get; set; } = "";
        public string EstatusConexion { get; set; } = "";
        public string ServerVersion { get; set; } = "";
    }
}
