/*
 * BD extends the connection data with the ADO.NET command and adapter fields that
 * EjecutarSPRespuesta reassigns on each call. It also provides helpers that turn DataTable and
 * DataSet contents into dictionaries or text for the response shapes. Column names become keys,
 * and cell values stay as their .NET objects, with DBNull for SQL NULL.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace CyleVo
{
    public class BD : CyleVo.Estructuras.DatosConexionSQL
    {
        /// <summary>
        /// Reassigned by ProcesarDatos on every call and shared by all calls made on the same
        /// instance.
        /// </summary>
        internal SqlDataAdapter _ObtencionDatos = new SqlDataAdapter();
        internal SqlCommand _Comando = new SqlCommand();
        internal SqlCommand _Comando2 = new SqlCommand();
        public BD(string RutaLog = "") : base()
        {
        }
        /// <summary>
        /// Passes the four connection values to the DatosConexionSQL constructor.
        /// </summary>
        public BD(Estructuras.DatosConexionSQL datosSQL, string RutaLog = "") : base(datosSQL.Estancia, datosSQL.BaseDatos, datosSQL.Usuario, datosSQL.Contraseña)
        {

        }
        /// <summary>
        /// Maps column positions to names. For example, columns id and nombre give {columna0: id,
        /// columna1: nombre}.
        /// </summary>
        protected Dictionary<string, string> stringJsonTablaTitulos(System.Data.DataTable tabla)
        {
            Dictionary<string, string> miJson = new Dictionary<string, string>();
            int numeroColumna = 0;
            foreach (System.Data.DataColumn columna in tabla.Columns)
            {
                miJson.Add("columna" + numeroColumna, columna.ColumnName);
                numeroColumna = numeroColumna + 1;
            }
            return (miJson);
        }
        /// <summary>
        /// Produces one dictionary per row, mapping column name to cell value. An empty table gives
        /// an empty list.
        /// </summary>
        protected List<Dictionary<string, object>> stringJsonTablaDatos(System.Data.DataTable tabla)
        {
            List<Dictionary<string, object>> lista = new List<Dictionary<string, object>>();
            foreach (System.Data.DataRow row in tabla.Rows)
            {
                Dictionary<string, object> miJson = new Dictionary<string, object>();
                foreach (System.Data.DataColumn columna in tabla.Columns)
                {
                    miJson.Add(columna.ColumnName, row[columna]);
                }
                lista.Add(miJson);
            }
            return (lista);
        }
        /// <summary>
        /// Tables are keyed Table1, Table2, ... numbered from 1 in DataSet order, regardless of the
        /// DataTable names. Each entry holds campos (column names) and datos (rows as
        /// dictionaries). Once a status table has been removed, the first data table is Table1.
        /// </summary>
        protected Dictionary<string, object> stringJsonTablasDatos(System.Data.DataSet tablas)
        {
            Dictionary<string, object> miJson = new Dictionary<string, object>();
            Dictionary<string, object> miJsonTabla;
            List<Dictionary<string, object>> collectionDatosTabla;
            Dictionary<string, object> miJsonIDTabla;
            int numeroTabla = 0;
            foreach (System.Data.DataTable tabla in tablas.Tables)
            {
                List<string> titulosTabla = new List<string>();
                foreach (System.Data.DataColumn columna in tabla.Columns)
                {
                    titulosTabla.Add(columna.ColumnName);
                }
                collectionDatosTabla = new List<Dictionary<string, object>>();
                foreach (System.Data.DataRow row in tabla.Rows)
                {
                    miJsonTabla = new Dictionary<string, object>();
                    foreach (System.Data.DataColumn columna in tabla.Columns)
                    {
                        miJsonTabla.Add(columna.ColumnName, row[columna]);
                    }
                    collectionDatosTabla.Add(miJsonTabla);
                }
                miJsonIDTabla = new Dictionary<string, object>();
                miJsonIDTabla.Add("campos", titulosTabla);
                miJsonIDTabla.Add("datos", collectionDatosTabla);
                numeroTabla = numeroTabla + 1;
                miJson.Add("Table" + numeroTabla, miJsonIDTabla);
            }
            return (miJson);
        }
        /// <summary>
        /// Assembles the text by hand, with unquoted table, campos and datos keys. For example, one
        /// table with column id gives { Table1: { campos: ["id"],  datos: [{"id":1}] } }, and a
        /// DataSet with no tables gives "{ }".
        /// </summary>
        protected string DataTableAJSON(System.Data.DataSet tablas)
        {
            List<string> titulosTabla;
            int numeroTabla = 0;
            string DatosJSON = "{";
            foreach (System.Data.DataTable tabla in tablas.Tables)
            {
                titulosTabla = new List<string>();
                foreach (System.Data.DataColumn columna in tabla.Columns)
                {
                    titulosTabla.Add(columna.ColumnName);
                }
                var CamposJSON = Newtonsoft.Json.JsonConvert.SerializeObject(titulosTabla);
                var DatosJSONTabla = Newtonsoft.Json.JsonConvert.SerializeObject(tabla);

                numeroTabla = numeroTabla + 1;
                var TableJS = $" Table{(numeroTabla)}: {{ campos: { CamposJSON },  datos: { DatosJSONTabla } }} ";
                // The comma goes only before the second and later tables.
                DatosJSON += (numeroTabla > 1 ? "," : "") + TableJS;
            }
            DatosJSON += " }";
            return DatosJSON;
        }
    }
}
