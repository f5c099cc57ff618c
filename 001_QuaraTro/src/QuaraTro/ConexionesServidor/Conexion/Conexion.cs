/*
 * For one base id, looks up that base's server, database name and credentials in the configurator
 * database, then opens a BaseDatos_MVC to that system database. All the work happens in the
 * constructor. The properties keep their initial values ("0", an empty dictionary, a BaseDatos_MVC
 * built from "") until the lookup succeeds. If it fails, the constructor throws instead.
 */
using System;
using System.Collections.Generic;
using CyleVo.Estructuras;

namespace ConexionesServidor
{
    public class Conexion
    {

        public string IdBase{
            get;
        } = "0";
        public Dictionary<string, object> datosBase { get; private set; } = new Dictionary<string, object>();
        public BaseDatos_MVC BD_Sistema { get; private set; } = new BaseDatos_MVC("");


        //CONEXION A BASE DE DATOS
        public Conexion(ConexionConfigurador conexionConfigurador, string IdBase, string RutaLog = "")
        {
            // The id is assigned before the query, and the query sends it as "idBasesERP".
            this.IdBase = IdBase;
            try
            {
                BaseDatos_MVC BD_datosBase = conexionConfigurador.ConexionBD;
                DatosConsulta dc = new DatosConsulta();
                dc.DatosReceptor = new Dictionary<string, string>
                {
                    { "opcion", "datosBase" },
                    { "idBasesERP",IdBase }
                };
                dc.Ejecutar = "4";
                // With option D the response returns its row as a dictionary in DatosEnvio, which
                // is stored below.
                dc.opcionTD = Opcion_Estructura_Datos.D;
                DatosRespuesta datosRes = BD_datosBase.Ejecutar(dc);
                // Any bandera other than "0" is an error, and its mensaje becomes the exception
                // text.
                if (datosRes.bandera != "0")
                    throw new CyleVo.Excepciones.ResponseException(datosRes.mensaje);
                datosBase = datosRes.DatosEnvio;
                if (datosBase.Count == 0) throw new Exception("No existen datos de la base de datos");
                // The keys baseSQL, clave, servidor and usuario must all be present, or the
                // indexer throws KeyNotFoundException. A null value is passed on as a null field.
                BD_Sistema = new BaseDatos_MVC(
                    new DatosConexionSQL
                    {
                        BaseDatos = datosBase["baseSQL"]?.ToString(),
                        Contraseña = datosBase["clave"]?.ToString(),
                        Estancia = datosBase["servidor"]?.ToString(),
                        Usuario = datosBase["usuario"]?.ToString()
                    },
                    RutaLog
                );
            }
            catch (Exception e)
            {
                throw e;
            }
        }

    }
}
