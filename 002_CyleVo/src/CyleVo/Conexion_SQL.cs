/*
 * Builds a SqlConnection from the four connection values inherited from DatosConexionSQL. Both
 * filled constructors copy the values first and only then format them into the connection string,
 * so SQLCon keeps the values it had at construction even if the properties change later. The
 * parameterless constructor leaves SQLCon null.
 */
using CyleVo.Estructuras;
using System.Data.SqlClient;

namespace CyleVo
{
    public class ConexionSQL : CyleVo.Estructuras.DatosConexionSQL
    {
        public SqlConnection SQLCon { get; set; }
        public ConexionSQL()
        {
            
        }
        /// <summary>
        /// Copies all four fields from _d after the base constructor has run with no values.
        /// </summary>
        public ConexionSQL(DatosConexionSQL _d) : base()
        {
            Estancia = _d.Estancia;
            BaseDatos = _d.BaseDatos;
            Usuario = _d.Usuario;
            Contraseña = _d.Contraseña;
            SQLCon = new SqlConnection(Crear_Cadena_Conexion());
        }
        public ConexionSQL(string Estancia, string BaseDatos, string Usuario, string Contraseña) : base()
        {
            this.Estancia = Estancia;
            this.BaseDatos = BaseDatos;
            this.Usuario = Usuario;
            this.Contraseña = Contraseña;
            SQLCon = new SqlConnection(Crear_Cadena_Conexion());
        }

        /// <summary>
        /// Esta función se encarga se crear la cadena de conexión
        /// </summary>
        public string Crear_Cadena_Conexion()
        {
            return(string.Format("Data Source={0};Initial Catalog={1};User Id={2};Password={3};Persist Security Info=True", Estancia, BaseDatos, Usuario, Contraseña));
        }
    }
}
