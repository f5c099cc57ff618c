/*
 * Formats request-log records as fixed-width lines and supplies the clock used to time requests.
 */
using System;

namespace CyleVo.Log
{
    public class TiempoPeticion
    {
        public string GenerarLinea(FilaLogPeticion filaLog)
        {
            // Generar linea de respuesta

            string Linea = "";

            // Column widths are 25, 55, 30, 15, 5, 10 and 10, each left-aligned and padded with
            // spaces or cut to width. A null or empty field contributes nothing, which shifts
            // every later column left.
            Linea += AjustarPalabra(filaLog.Controlador, 25, " ", Log.Orientacion.Derecha);
            Linea += AjustarPalabra(filaLog.Vista, 55, " ", Log.Orientacion.Derecha);
            Linea += AjustarPalabra(filaLog.SP, 30, " ", Log.Orientacion.Derecha);
            Linea += AjustarPalabra(filaLog.Tiempo, 15, " ", Log.Orientacion.Derecha);
            Linea += AjustarPalabra(filaLog.IdUsuario, 5, " ", Log.Orientacion.Derecha);
            Linea += AjustarPalabra(filaLog.EstatusConexion, 10, " ", Log.Orientacion.Derecha);
            Linea += AjustarPalabra(filaLog.ServerVersion, 10, " ", Log.Orientacion.Derecha);

            return Linea;
        }

        public static DateTime Tiempo() =>
            DateTime.Now;

        /// <summary>
        /// Cuts p to max characters, or pads it with car up to max; Derecha appends the padding and
        /// any other value prepends it. For example, ("abc", 5) gives "abc  ", or "  abc" with
        /// Izquierda, and ("abcdef", 4) gives "abcd". A multi-character car adds all of its
        /// characters at each padding step.
        /// </summary>
        public static String AjustarPalabra(string p, int max, string car = " ", Log.Orientacion o = Log.Orientacion.Derecha)
        {
            // Orientacion 0 -> derecha
            if (string.IsNullOrEmpty(p))
            {
                return "";
            }
            int tam = p.Length;
            if (tam > max)
            {
                return p.Substring(0, max);
            }
            else
            {
                if (o == Log.Orientacion.Derecha)
                {
                    for (int i = 0; i < max - tam; i++)
                    {
                        p += car;
                    }
                }
                else
                {
                    string nuevo = "";
                    for (int i = 0; i < max - tam; i++)
                    {
                        nuevo += car;
                    }
                    p = nuevo + p;
                }
                return p;
            }
        }
    }
}
