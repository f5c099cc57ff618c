/*
 * LogJSON serializes an object with Newtonsoft.Json and appends it as one line through LogTXT.
 * Orientacion and Columna_Linea describe a padded column of a fixed-width line.
 */
using System;

namespace CyleVo.Log
{
    public class LogJSON
    {
        public static void Crear(string ruta, Object json)
        {
            try
            {
                LogTXT.Crear(ruta, Newtonsoft.Json.JsonConvert.SerializeObject(json));
            }catch(Exception ex)
            {
                throw ex;
            }
        }
    }

    public enum Orientacion
    {
        /// <summary>
        /// Derecha pads on the right in AjustarPalabra, so the word stays left-aligned.
        /// </summary>
        Derecha = 0,
        Izquierda
    }
    public class Columna_Linea
    {
        public string Palabra { get; set; }
        /// <summary>
        /// Tamaño maximo que tendra este elemento.
        /// </summary>
        public int Tamaño { get; set; }
        public string Caracter { get; set; }
        public Log.Orientacion OrientacionPalabra { get; set; }
    }
}
