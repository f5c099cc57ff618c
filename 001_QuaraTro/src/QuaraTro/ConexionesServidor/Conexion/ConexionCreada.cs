/*
 * Pairs a configurator connection with a Conexion resolved for one base id. It exposes that base's
 * system database and the raw details from the lookup. Both constructors build the configurator
 * first, because Conexion needs it to look up the base.
 */
using System.Collections.Generic;
using CyleVo.Estructuras;

namespace ConexionesServidor
{
    public class ConexionCreada
    {
        public string IdBase{
            // The default "1" is always overwritten, because both constructors assign IdBase.
            get;protected set;
        } = "1";
        
        /// <summary>
        /// These are public, writable fields. Reassigning con changes what BD_sistema and DatosBase
        /// return.
        /// </summary>
        public Conexion con = null;
        public ConexionConfigurador conexionConfigurador = null;

        /// <summary>
        /// Uses the configurator's built-in connection defaults.
        /// </summary>
        public ConexionCreada(string idBase, string rutaLog = ""){
            conexionConfigurador = new ConexionConfigurador();
            IdBase = idBase;
            con = new Conexion(conexionConfigurador, IdBase, rutaLog);
        }

        public ConexionCreada(DatosConexionSQL datosConexionSQLConf, string idBase, string rutaLog = "")
        {
            conexionConfigurador = new ConexionConfigurador(datosConexionSQLConf);
            IdBase = idBase;
            con = new Conexion(conexionConfigurador, IdBase, rutaLog);
        }

        /// <summary>
        /// Delegates to con on every read, so nothing is cached here.
        /// </summary>
        public BaseDatos_MVC BD_sistema { get { return con.BD_Sistema; }  }
        public Dictionary<string, object> DatosBase { get { return con.datosBase; } }
    }
}
