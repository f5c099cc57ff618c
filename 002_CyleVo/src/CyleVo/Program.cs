/*
 * Console sample that sends one request through BaseDatos_MVC.Ejecutar and prints the response
 * serialized as JSON. Ejecutar "15" is a catalog id resolved through SPbase, and opcionTD T
 * returns the DataSet. __LogPeticion turns on request tracking under the log root passed to the
 * constructor. The first command-line argument, when present, replaces the server instance.
 */
using CyleVo.Estructuras;
using System;

namespace CyleVo
{
    class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                DatosConsulta datosConsulta = new DatosConsulta
                {
                    DatosReceptor = new System.Collections.Generic.Dictionary<string, string>() { { "opcion", "MENU_USUARIO" }, { "idUsuario", "132" }, { "idBaseErp", "20" } },
                    Ejecutar = "15",
                    opcionTD = Opcion_Estructura_Datos.T,
                    __IdUsuario = "132",
                    __Controlador = "Nomina",
                    __LogPeticion = true,
                    __NombreSistema = "Interno",
                    __Vista = "AltaEmpleado"
                };

                // The log root is non-empty, so error logging is on as well.
                BaseDatos_MVC baseDatos_MVC = new BaseDatos_MVC(
                    new DatosConexionSQL() { BaseDatos = "erpConfigurador", Contraseña = "<CONTRASEÑA>", Estancia = args.Length > 0 ? args[0] : "servidor-sql.example\\INSTANCIA", Usuario = "usuario_app" }, 
                    "c:/sam"
                );
                DatosRespuesta datosRespuesta = baseDatos_MVC.Ejecutar(datosConsulta);
                Console.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(datosRespuesta));
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
    }
}
