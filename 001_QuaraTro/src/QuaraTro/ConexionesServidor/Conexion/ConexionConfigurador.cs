/*
 * Holds the connection settings for the configurator database and opens a BaseDatos_MVC to it. The
 * settings come either from built-in defaults or from supplied connection data. ConexionBD is
 * built once in the constructor, so changing the settings later does not change the open
 * connection.
 */
using CyleVo.Estructuras;

namespace ConexionesServidor
{
    public class ConexionConfigurador
    {
        public BaseDatos_MVC ConexionBD
        {
            get; protected set;
        }
        public string Estancia{
            get; set;
        } = @"dbhost.example\SQL2016";
        public string BaseDatos{
            get; set;
        } = "erpConfigurador";
        public string Usuario{
            get; set;
        } = "Admin";
        public string Contraseña{
            get; set;
        } = "<PASSWORD>";
        /// <summary>
        /// Property initializers run before this body, so the connection uses the default values
        /// shown above.
        /// </summary>
        public ConexionConfigurador()
        {
            // This overload also passes a log path, but the other constructor passes none.
            ConexionBD = new BaseDatos_MVC(
                new DatosConexionSQL {
                    Estancia= Estancia,
                    BaseDatos = BaseDatos,
                    Usuario= Usuario,
                    Contraseña = Contraseña
                },
                @"C:\Sam"
            );
        }

        /// <summary>
        /// The properties copy the supplied values, and ConexionBD is built from the same object,
        /// so the two stay consistent.
        /// </summary>
        public ConexionConfigurador(DatosConexionSQL datosConexionSQL)
        {
            Estancia = datosConexionSQL.Estancia;
            BaseDatos = datosConexionSQL.BaseDatos;
            Contraseña = datosConexionSQL.Contraseña;
            Usuario = datosConexionSQL.Usuario;
            ConexionBD = new BaseDatos_MVC(
                datosConexionSQL
            );
        }
    }
}
