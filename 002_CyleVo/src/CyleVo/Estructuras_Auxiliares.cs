/*
 * BaseDatos_MVC owns one EjecutarSPRespuesta and forwards every request to it in
 * TablaRespuestaOpcional mode. Ejecutar resolves the procedure by id through the catalog, while
 * the SinTablaSP variants use the name exactly as given. DatosBase holds the request fields the
 * executor reads: parameters, output shape (JSON unless set) and what to run.
 */
using CyleVo.Estructuras;
using System.Collections.Generic;

namespace CyleVo.Estructuras
{
    public class BaseDatos_MVC
    {
        /// <summary>
        /// One executor per instance, so its SP-id cache is shared by every call made through this
        /// object.
        /// </summary>
        private EjecutarSPRespuesta ejecutarSPRespuesta;
        public BaseDatos_MVC(string RutaLog = "")
        {
            ejecutarSPRespuesta = new EjecutarSPRespuesta(RutaLog);
        }
        public BaseDatos_MVC(DatosConexionSQL datosCon, string RutaLog = "")
        {
            ejecutarSPRespuesta = new EjecutarSPRespuesta(datosCon, RutaLog);
        }
        /// <summary>
        /// Arguments arrive as Estancia, Contraseña, BaseDatos, Usuario and are reordered for
        /// EjecutarSPRespuesta.
        /// </summary>
        public BaseDatos_MVC(string Estancia, string Contraseña, string BaseDatos, string Usuario, string RutaLog = "")
        {
            ejecutarSPRespuesta = new EjecutarSPRespuesta(Estancia, BaseDatos, Usuario, Contraseña, RutaLog);
        }
        public DatosRespuesta Ejecutar(DatosPeticion datosPeticion, bool excepcion = false)
        {
            return ejecutarSPRespuesta.ProcesarConsulta_TablaSP_TablaRespuestaOpcional(new DatosConsulta(datosPeticion), excepcion);
        }
        public DatosRespuesta Ejecutar(DatosConsulta datosConsulta, bool excepcion = false)
        {
            return ejecutarSPRespuesta.ProcesarConsulta_TablaSP_TablaRespuestaOpcional(datosConsulta, excepcion);
        }
        public DatosRespuesta Ejecutar_SinTablaSP_TablaRespuestaOpcional(DatosPeticion datosPeticion, bool excepcion = false)
        {
            return ejecutarSPRespuesta.ProcesarConsulta_SinTablaSP_TablaRespuestaOpcional(new DatosConsulta(datosPeticion), excepcion);
        }
        public DatosRespuesta Ejecutar_SinTablaSP_TablaRespuestaOpcional(DatosConsulta datosConsulta, bool excepcion = false)
        {
            return ejecutarSPRespuesta.ProcesarConsulta_SinTablaSP_TablaRespuestaOpcional(datosConsulta, excepcion);
        }
    }
    public class DatosBase
    {
        /// <summary>
        /// Set by ProcesarDatos to the resolved procedure name. Because it is internal, it is left
        /// out when the request is serialized.
        /// </summary>
        internal string SPNombreReal { get; set; }
        /// <summary>
        /// DefaultValueHandling.Ignore omits a value only when it equals the type default. A null
        /// dictionary is omitted, but an empty one is still written.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public Dictionary<string, string> DatosReceptor { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// opcionTD is omitted when it equals the enum's zero value, not when it equals the JSON
        /// initializer.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public Opcion_Estructura_Datos opcionTD { get; set; } = Opcion_Estructura_Datos.JSON;
        [Newtonsoft.Json.JsonProperty(DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public string Ejecutar { get; set; } = "";
    }
}
