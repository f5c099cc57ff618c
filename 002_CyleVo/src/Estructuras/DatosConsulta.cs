/*
 * Describes a database query request, with defaults for user id, logging, controller, view and
 * system name. A request object can be converted into it, which turns its text output option into
 * the output-format enum.
 */
using System;

namespace CyleVo.Estructuras
{
    /// <summary>
    /// Estructura de Datos para Consultar a la Base de Datos
    /// </summary>
    public class DatosConsulta : DatosBase
    {
        /// <summary>
        /// The defaults mean an unset request runs as user "0", with logging off, under the system
        /// name "SinSistema".
        /// </summary>
        public string __IdUsuario { get; set; } = "0";
        public bool __LogPeticion { get; set; } = false;
        public string __Controlador { get; set; } = "";
        public string __Vista { get; set; } = "";
        public string __NombreSistema { get; set; } = "SinSistema";

        public DatosConsulta() { }

        /// <summary>
        /// Copies the receiver data and execute value across, then maps the request's text option,
        /// not copying it directly.
        /// </summary>
        public DatosConsulta(DatosPeticion datosPeticion)
        {
            DatosReceptor = datosPeticion.DatosReceptor;
            Ejecutar = datosPeticion.Ejecutar;
            opcionTD = Relacionar_Opcion(datosPeticion.opcionTD);
        }

        /// <summary>
        /// Matching ignores case, and null becomes an empty string. "T" gives T, "JSONS" gives
        /// JSONS, and null or any unknown text such as "x" falls to JSON.
        /// </summary>
        private Opcion_Estructura_Datos Relacionar_Opcion(string opcion)
        {
            opcion = opcion?.ToLower() ?? "";
            Opcion_Estructura_Datos RetornoOpcion = Opcion_Estructura_Datos.JSON;

            switch (opcion)
            {
                case "t":
                    RetornoOpcion = Opcion_Estructura_Datos.T;
                    break;
                case "d":
                    RetornoOpcion = Opcion_Estructura_Datos.D;
                    break;
                case "json":
                    RetornoOpcion = Opcion_Estructura_Datos.JSON;
                    break;
                case "jsons":
                    RetornoOpcion = Opcion_Estructura_Datos.JSONS;
                    break;
                default:
                    RetornoOpcion = Opcion_Estructura_Datos.JSON;
                    break;
            }

            return RetornoOpcion;
        }
    }
}
