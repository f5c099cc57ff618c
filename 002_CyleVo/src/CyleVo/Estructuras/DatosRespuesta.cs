/*
 * Defines response containers: a base with a flag and a message, and a richer form adding a JSON
 * string, a DataSet and two dictionaries.
 */
using CyleVo.Log;
using System.Collections.Generic;
using System.Data;

namespace CyleVo.Estructuras
{
    public class DatosRespuestaBase
    {
        public string bandera { get; set; }
        public string mensaje { get; set; }

        public DatosRespuestaBase() { }
    }

    public class DatosRespuesta : DatosRespuestaBase
    {
        public string JSON_S { get; set; }
        public DataSet tablas { get; set; }
        public string bandera { get; set; }
        public string mensaje { get; set; }
        /// <summary>
        /// Both dictionaries start empty rather than null, so callers can add entries immediately
        /// without checking for a missing instance.
        /// </summary>
        public Dictionary<string, object> DatosEnvio { get; set; } = new Dictionary<string, object>();
        public Dictionary<string, object> DatosEnvioJson { get; set; } = new Dictionary<string, object>();
        public DatosRespuesta() { }
    }
}
