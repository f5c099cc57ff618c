/*
 * Connects through a configurator database, sends one request to the system database that
 * connection resolves, and prints the response serialized as JSON. The server instance is the
 * first command-line argument, or a fixed default when there is none. The request fields are set
 * before the call, and any failure ends the program with the exception.
 */
using System;
using System.Collections.Generic;
using ConexionesServidor;
using CyleVo.Estructuras;

namespace ConexionesServidor
{
    class Program
    {

        static void Main(string[] args)
        {
            // The ConexionCreada constructor already queries the configurator for base "11" and
            // builds BD_sistema, so a connection or lookup failure throws here, outside the try
            // block.
            ConexionCreada c = new ConexionCreada(new DatosConexionSQL() {
                BaseDatos = "erpConfigurador",
                Contraseña = "<PASSWORD>",
                Estancia = args.Length > 0 ? args[0] : @"PROG-TEST\PROG",
                Usuario = "bases"
            }, "11");
            DatosConsulta dc = new DatosConsulta();
            // The "opcion" entry selects the operation, and "json" carries an array of records as
            // one string, with each record holding a selection flag and its ids.
            dc.DatosReceptor = new Dictionary<string, string>
            {
                { "opcion", "guardarArbolMenu" },
                { "json", "[{\"seleccionado\":0,\"idSysEmpresas\":10,\"idSysCPCentroCosto\":\"GLAZA01\",\"idBaseERP\":20,\"idPerfil\":19},{\"seleccionado\":1,\"idSysEmpresas\":10,\"idSysCPCentroCosto\":\"GLAZA02\",\"idBaseERP\":20,\"idPerfil\":19},{\"seleccionado\":1,\"idSysEmpresas\":10,\"idSysCPCentroCosto\":\"GLAZA03\",\"idBaseERP\":20,\"idPerfil\":19},{\"seleccionado\":1,\"idSysEmpresas\":10,\"idSysCPCentroCosto\":\"GLAZA04\",\"idBaseERP\":20,\"idPerfil\":19},{\"seleccionado\":1,\"idSysEmpresas\":10,\"idSysCPCentroCosto\":\"GLAZA05\",\"idBaseERP\":20,\"idPerfil\":19},{\"seleccionado\":1,\"idSysEmpresas\":10,\"idSysCPCentroCosto\":\"GLAZA06\",\"idBaseERP\":20,\"idPerfil\":19},{\"seleccionado\":1,\"idSysEmpresas\":11,\"idSysCPCentroCosto\":\"GLAGE01\",\"idBaseERP\":20,\"idPerfil\":19},{\"seleccionado\":1,\"idSysEmpresas\":11,\"idSysCPCentroCosto\":\"GLAGE02\",\"idBaseERP\":20,\"idPerfil\":19}]" }
            };
            dc.Ejecutar = "11";
            // Asks for the result in the JSONS data structure, not the dictionary form that
            // Conexion requests.
            dc.opcionTD = Opcion_Estructura_Datos.JSONS;
            dc.__IdUsuario = "132";
            try
            {
                // Ejecutar reads the receptor data, the execution code, the structure option and
                // the user id set above, so all of them must be assigned before this call.
                DatosRespuesta datosRES = c.BD_sistema.Ejecutar(dc);
                Console.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(datosRES));
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
