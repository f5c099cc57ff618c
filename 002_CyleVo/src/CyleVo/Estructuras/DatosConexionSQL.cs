/*
 * Holds the four values needed to reach a SQL Server database: instance, database, user and
 * password, all settable after construction.
 */
using CyleVo.Log;
using System.Data.SqlClient;

namespace CyleVo.Estructuras
{
    /// <summary>
    /// Almacena los datos de conexion
    /// </summary>
    public class DatosConexionSQL
    {
        public string Estancia { get; set; }
        public string Contraseña { get; set; }
        public string BaseDatos { get; set; }
        public string Usuario { get; set; }

        /// <summary>
        /// The parameterless constructor fills every field with a built-in default, so an instance
        /// is usable without further setup.
        /// </summary>
        public DatosConexionSQL()
        {
            Estancia = "servidor-sql.example";
            BaseDatos = "erpConfigurador";
            Contraseña = "<PASSWORD>";
            Usuario = "sa";
        }
        /// <summary>
        /// Copies the four arguments unchanged. Note the parameter order: instance, database, user,
        /// then password.
        /// </summary>
        public DatosConexionSQL(string Estancia, string BaseDatos, string Usuario, string Contraseña)
        {
            this.Estancia = Estancia;
            this.BaseDatos = BaseDatos;
            this.Usuario = Usuario;
            this.Contraseña = Contraseña;
        }
    }
}
