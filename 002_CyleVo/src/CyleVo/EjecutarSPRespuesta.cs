/*
 * Runs a stored procedure over a fresh SQL connection, reads an optional status row (bandera,
 * mensaje) from its first result table, and packs the remaining tables into the output shape
 * chosen by opcionTD. Each public ProcesarConsulta_* overload only picks two options and forwards
 * to ProcesarDatos. The first option decides whether Ejecutar is the real procedure name or an id
 * looked up through SPbase, and the second decides how strictly the status table is required.
 * SPbase caches the id-to-name map in _listaSP and fills it by calling ProcesarDatos itself
 * against procedimientosAlmacenados_CRUD. Errors, and per-request timing lines and JSON dumps when
 * a request asks for them, are appended to text files under RutaLog/log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using CyleVo.Log;

namespace CyleVo
{
    public class EjecutarSPRespuesta : BD
    {
        /// <summary>
        /// Root folder for every log file. An empty value turns the error log off.
        /// </summary>
        private string RutaLog = "";
        /// <summary>
        /// Set by each constructor when RutaLog is non-empty. It gates only the error log; the
        /// per-request log is controlled by dConsulta.__LogPeticion.
        /// </summary>
        private Boolean GeneraLog = false;
        /// <summary>
        /// Formats the fixed-width line written to the per-request log.
        /// </summary>
        private TiempoPeticion tiempoPeticion = new TiempoPeticion();
        /// <summary>
        /// Cache of id -&gt; stored procedure name, filled by SPbase. It lives per instance, so
        /// each new EjecutarSPRespuesta queries the catalog again on its first TablaSP lookup.
        /// </summary>
        private Dictionary<string, string> _listaSP = new Dictionary<string, string>();
        /// <summary>
        /// Leaves the connection values as the parameterless DatosConexionSQL sets them;
        /// ProcesarDatos later builds its connection from whatever values this instance holds.
        /// </summary>
        public EjecutarSPRespuesta(string RutaLog = "") : base()
        {
            this.RutaLog = RutaLog;
            if (!string.IsNullOrEmpty(RutaLog))
            {
                GeneraLog = true;
            }
        }
        /// <summary>
        /// Connection values come from datosConexionSQL through BD, while the log root is kept only
        /// in this class.
        /// </summary>
        public EjecutarSPRespuesta(Estructuras.DatosConexionSQL datosConexionSQL, string RutaLog = "") : base(datosConexionSQL, "")
        {
            this.RutaLog = RutaLog;
            if (!string.IsNullOrEmpty(RutaLog))
            {
                GeneraLog = true;
            }
        }
        /// <summary>
        /// Usar este constructor
        /// </summary>
        public EjecutarSPRespuesta(String Estancia, string BaseDatos, string Usuario, string Contraseña, string RutaLog = "") : base(new Estructuras.DatosConexionSQL() { Estancia = Estancia, BaseDatos = BaseDatos, Usuario = Usuario, Contraseña = Contraseña }, "")
        {
            this.RutaLog = RutaLog;
            if (!string.IsNullOrEmpty(RutaLog))
            {
                GeneraLog = true;
            }
        }
        /// <summary>
        /// This is the core pipeline: open the connection, resolve the procedure name, bind every
        /// DatosReceptor entry as a parameter, fill a DataSet, read the status, then shape the
        /// output. bandera is "-1" for a missing or unparseable status and "-2" for any exception
        /// (the exception is rethrown instead when excepcion is true). A negative bandera from the
        /// procedure is passed through without data. Otherwise the parsed bandera is returned
        /// together with the data. The connection is per call, but _Comando and _ObtencionDatos are
        /// instance fields overwritten on every call.
        /// </summary>
        internal Estructuras.DatosRespuesta ProcesarDatos(Estructuras.DatosConsulta dConsulta, Opcion_Consulta opcionConsulta, Opcion_Busqueda_Resultado opcionBusquedaResultado, bool excepcion = false)
        {
            Estructuras.DatosRespuesta datosRespuesta = new Estructuras.DatosRespuesta();
            string log = "";
            string logPeticion = "";
            string carpetaPeticion = "";
            // ConexionSQL(this) copies this instance's connection values, so each call gets its
            // own SqlConnection, which the using block disposes.
            ConexionSQL conexionSQL = new ConexionSQL(this);
            using (SqlConnection ConLocal = conexionSQL.SQLCon)
            {
                try
                {
                    DataSet _collectionTablasDatos = new DataSet();
                    // Start time for the Tiempo column of the request log, measured up to the
                    // moment each log line is built.
                    DateTime Inicio = TiempoPeticion.Tiempo();

                    #region log
                    // The error log path is
                    // RutaLog/log/<__NombreSistema>/<__IdUsuario>/<dd.MM.yyyy>_LogErrores.txt, one
                    // file per user and day. RutaDentroDeLog throws when the request fields would
                    // resolve outside RutaLog/log, and that exception ends in the catch below with
                    // bandera "-2".
                    if (GeneraLog)
                    {
                        string fecha = DateTime.Now.ToString("dd.MM.yyyy");
                        log = RutaDentroDeLog(RutaLog + "/log/" + dConsulta.__NombreSistema + "/" + dConsulta.__IdUsuario + "/");

                        if (!Directory.Exists(log))
                        {
                            Directory.CreateDirectory(log);
                        }
                        log = log + fecha + "_LogErrores.txt";
                    }
                    // Request tracking is switched on per request by __LogPeticion, independently
                    // of GeneraLog. Its folder adds __Controlador and __Vista to the path and
                    // passes the same RutaLog/log containment check.
                    if (dConsulta.__LogPeticion)
                    {
                        carpetaPeticion = RutaDentroDeLog(RutaLog + "/log/" + dConsulta.__NombreSistema + "/" + dConsulta.__Controlador + "/" + dConsulta.__Vista + "/" + dConsulta.__IdUsuario + "/");

                        if (!Directory.Exists(carpetaPeticion))
                        {
                            Directory.CreateDirectory(carpetaPeticion);
                        }
                        logPeticion = carpetaPeticion + DateTime.Now.ToString("dd.MM.yyyy") + "_SeguimientoPeticiones.txt";
                    }
                    #endregion log
                    // The connection is opened before SPbase runs, so a cache miss during the
                    // lookup opens a second connection while this one is still open.
                    ConLocal.Open();

                    // With SinTablaSP, Ejecutar is already the procedure name. With TablaSP,
                    // Ejecutar is an id such as "15" that SPbase maps to a name. SPbase throws on
                    // an unknown id or a failed catalog query, which ends with bandera "-2".
                    if (opcionConsulta == Opcion_Consulta.SinTablaSP)
                    {
                        dConsulta.SPNombreReal = dConsulta.Ejecutar;
                    }
                    else
                    {
                        dConsulta.SPNombreReal = SPbase(dConsulta.Ejecutar);
                    }

                    _Comando = new SqlCommand(dConsulta.SPNombreReal, ConLocal);
                    _Comando.CommandType = CommandType.StoredProcedure;
                    // 1200 seconds, that is 20 minutes, per command.
                    _Comando.CommandTimeout = 1200;

                    // Each key must match a procedure parameter name. Every value is sent as a
                    // string, and SQL Server converts it to the declared parameter type.
                    if (dConsulta.DatosReceptor.Count > 0)
                    {
                        _Comando.Parameters.Clear();
                        foreach (KeyValuePair<string, string> Elemento in dConsulta.DatosReceptor)
                        {
                            _Comando.Parameters.Add(new SqlParameter(Elemento.Key, Elemento.Value));
                        }
                    }
                    _ObtencionDatos = new SqlDataAdapter(_Comando);
                    // Each result set of the procedure becomes one DataTable in the DataSet, in
                    // the order the procedure returns them.
                    _ObtencionDatos.Fill(_collectionTablasDatos);

                    string bandera = "";
                    string mensaje = "";
                    // In TablaRespuesta mode, the first table must exist and carry a bandera
                    // column. Its first row gives bandera and mensaje ("--" when there is no
                    // mensaje column), and the table is then removed so only data tables remain. A
                    // first table without bandera gives "-1" and stays in the DataSet. An empty
                    // first table throws at Rows[0] and is reported as "-2".
                    if (opcionBusquedaResultado == Opcion_Busqueda_Resultado.TablaRespuesta)
                    {
                        if (_collectionTablasDatos.Tables.Count == 0)
                        {
                            // Returns before any request-log line is written.
                            datosRespuesta.bandera = "-1";
                            datosRespuesta.mensaje = "No se encotraron tablas de respuesta";
                            return datosRespuesta;
                        }
                        DataTable _TablaDatosRespuesta = _collectionTablasDatos.Tables[0];
                        DataRow _FilaRespuesta = _TablaDatosRespuesta.Rows[0];

                        if (_TablaDatosRespuesta.Columns.Contains("bandera"))
                        {
                            bandera = _FilaRespuesta["bandera"].ToString();
                            mensaje = _TablaDatosRespuesta.Columns.Contains("mensaje") ? _FilaRespuesta["mensaje"].ToString() : "--";
                            _collectionTablasDatos.Tables.RemoveAt(0);
                        }
                        else
                        {
                            // This case writes an error block here, and because "-1" parses as
                            // negative the check further down writes a second block for the same
                            // request.
                            bandera = "-1";
                            mensaje = "El sp no contiene la tabla respuesta";
                            if (GeneraLog)
                            {
                                List<string> mensajes = new List<string>();
                                mensajes.Add("/******************************************************************/");
                                // hh is the 12-hour clock with no AM/PM marker.
                                mensajes.Add("Fecha -> " + DateTime.Now.ToString("dd.MM.yyyy_hh.mm.ss.fff"));

                                mensajes.Add("=======Sp=======");
                                mensajes.Add(dConsulta.SPNombreReal);

                                mensajes.Add("=======Parametros=======");
                                mensajes.Add("");
                                foreach (KeyValuePair<string, string> item in dConsulta.DatosReceptor)
                                {
                                    mensajes.Add(item.Key + " -> " + item.Value);
                                }
                                mensajes.Add("=======OpcionTD=======");
                                mensajes.Add(dConsulta.opcionTD.ToString());
                                mensajes.Add("");

                                mensajes.Add("=============Mensaje del error=============");
                                mensajes.Add("Mensaje ===>" + mensaje);
                                mensajes.Add("Bandera ===>" + bandera);
                                mensajes.Add("");

                                mensajes.Add("/******************************************************************/");
                                LogTXT.Crear(log, mensajes);
                            }
                        }
                    }
                    else if (opcionBusquedaResultado == Opcion_Busqueda_Resultado.SinTablaRespuesta)
                    {
                        // Every returned table is kept as data and success is assumed.
                        bandera = "0";
                        mensaje = "Respuesta correcta";
                    }
                    else if (opcionBusquedaResultado == Opcion_Busqueda_Resultado.TablaRespuestaOpcional)
                    {
                        // In TablaRespuestaOpcional mode, a first table counts as the status table
                        // only when it has rows and has either a bandera or a mensaje column; a
                        // missing bandera then defaults to "0". In every other case all tables
                        // stay as data, with bandera "0" and mensaje "--". Example: a first table
                        // with the single column mensaje and row "ok" gives bandera "0" and
                        // mensaje "ok", and that table is dropped. A status-shaped table with no
                        // rows is kept as data.
                        if (_collectionTablasDatos.Tables.Count == 0)
                        {
                            bandera = "0";
                            mensaje = "Respuesta correcta";
                        }
                        else
                        {
                            DataTable _TablaDatosRespuesta = _collectionTablasDatos.Tables[0];
                            if (_TablaDatosRespuesta.Rows.Count > 0)
                            {
                                var _FilaRespuesta = _TablaDatosRespuesta.Rows[0];
                                if (_TablaDatosRespuesta.Columns.Contains("bandera") || _TablaDatosRespuesta.Columns.Contains("mensaje"))
                                {
                                    bandera = _TablaDatosRespuesta.Columns.Contains("bandera") ? _FilaRespuesta["bandera"].ToString() : "0";
                                    mensaje = _TablaDatosRespuesta.Columns.Contains("mensaje") ? _FilaRespuesta["mensaje"].ToString() : "--";
                                    _collectionTablasDatos.Tables.RemoveAt(0);
                                }
                                else
                                {
                                    bandera = "0";
                                    mensaje = "--";
                                }
                            }
                            else
                            {
                                bandera = "0";
                                mensaje = "--";
                            }
                        }
                    }

                    // bandera is parsed as a float in the current culture. For example, "-1" or
                    // "-3" is an error, "0" or "2" continues, and "OK" fails to parse. A NULL
                    // bandera cell becomes "" through ToString and also fails to parse.
                    float numeroBandera = 0;
                    bool val = float.TryParse(bandera, out numeroBandera);
                    // When bandera is negative, only bandera and mensaje are returned, with no
                    // data. The error log and a request-log line with Estatus Error are written if
                    // they are enabled.
                    if (val && numeroBandera < 0)
                    {
                        if (GeneraLog)
                        {
                            List<string> mensajes = new List<string>();
                            mensajes.Add("/******************************************************************/");
                            mensajes.Add("Fecha -> " + DateTime.Now.ToString("dd.MM.yyyy_hh.mm.ss.fff"));

                            mensajes.Add("=======Sp=======");
                            mensajes.Add(dConsulta.SPNombreReal);

                            mensajes.Add("=======Parametros=======");
                            mensajes.Add("");
                            foreach (KeyValuePair<string, string> item in dConsulta.DatosReceptor)
                            {
                                mensajes.Add(item.Key + " -> " + item.Value);
                            }
                            mensajes.Add("=======OpcionTD=======");
                            mensajes.Add(dConsulta.opcionTD.ToString());
                            mensajes.Add("");

                            mensajes.Add("=============Mensaje del error=============");
                            mensajes.Add("Mensaje ===>" + mensaje);
                            mensajes.Add("Bandera ===>" + bandera);
                            mensajes.Add("");

                            mensajes.Add("/******************************************************************/");
                            LogTXT.Crear(log, mensajes);
                        }
                        if (dConsulta.__LogPeticion)
                        {
                            FilaLogPeticion filaLog = new FilaLogPeticion()
                            {
                                Controlador = dConsulta.__Controlador,
                                Vista = dConsulta.__Vista,
                                Tiempo = (TiempoPeticion.Tiempo().Subtract(Inicio)).TotalSeconds.ToString(),
                                IdUsuario = dConsulta.__IdUsuario,
                                SP = dConsulta.SPNombreReal,
                                Estatus = "Error"
                            };
                            LogTXT.Crear(logPeticion, tiempoPeticion.GenerarLinea(filaLog));
                        }
                        return new Estructuras.DatosRespuesta()
                        {
                            bandera = bandera,
                            mensaje = mensaje
                        };
                    }
                    else if (!val)
                    {
                        // When bandera cannot be parsed, only the request log records it and no
                        // error-log block is written. The response replaces the procedure's
                        // bandera and mensaje.
                        if (dConsulta.__LogPeticion)
                        {
                            FilaLogPeticion filaLog = new FilaLogPeticion()
                            {
                                Controlador = dConsulta.__Controlador,
                                Vista = dConsulta.__Vista,
                                Tiempo = (TiempoPeticion.Tiempo().Subtract(Inicio)).TotalSeconds.ToString(),
                                IdUsuario = dConsulta.__IdUsuario,
                                SP = dConsulta.SPNombreReal,
                                Estatus = "Error"
                            };
                            LogTXT.Crear(logPeticion, tiempoPeticion.GenerarLinea(filaLog));
                        }
                        return new Estructuras.DatosRespuesta()
                        {
                            bandera = "-1",
                            mensaje = "El valor de la tabla de respuesta, no puede ser convertido. Bandera no valida."
                        };
                    }

                    // opcionTD selects exactly one output shape. Because a recognised status table
                    // has been removed, Tables[0] is the first data table.
                    if (dConsulta.opcionTD == Estructuras.Opcion_Estructura_Datos.T)
                    {
                        // T returns the DataSet itself, including any first table that was not
                        // recognised as a status table.
                        datosRespuesta.tablas = _collectionTablasDatos;
                    }
                    if (dConsulta.opcionTD == Estructuras.Opcion_Estructura_Datos.D)
                    {
                            // D keeps only the first row of the first table, as column name ->
                            // value. Later rows and tables are dropped, and an empty result gives
                            // an empty dictionary.
                            Dictionary<string, object> miJson = new Dictionary<string, object>();

                        if (_collectionTablasDatos.Tables.Count > 0)
                        {
                            System.Data.DataTable table = _collectionTablasDatos.Tables[0];

                            foreach (System.Data.DataRow row in table.Rows)
                            {
                                foreach (System.Data.DataColumn col in table.Columns)
                                {
                                    string nombreColumna = col.ColumnName;
                                    miJson.Add(nombreColumna, row[nombreColumna]);
                                }
                                break;
                            }
                        }
                        datosRespuesta.DatosEnvio = miJson;
                    }
                    if (dConsulta.opcionTD == Estructuras.Opcion_Estructura_Datos.JSON)
                    {
                        // JSON gives one dictionary per table, built by stringJsonTablasDatos.
                        datosRespuesta.DatosEnvioJson = stringJsonTablasDatos(_collectionTablasDatos);
                    }
                    if (dConsulta.opcionTD == Estructuras.Opcion_Estructura_Datos.JSONS)
                    {
                        // JSONS gives a single text built by DataTableAJSON.
                        datosRespuesta.JSON_S = DataTableAJSON(_collectionTablasDatos);
                    }
                    datosRespuesta.bandera = bandera;
                    datosRespuesta.mensaje = mensaje;

                    // Only on success, the request log gets an Exitoso line that includes
                    // connection state and server version. The whole dConsulta is also dumped to
                    // <carpetaPeticion>/<dd.MM.yyyy>/<timestamp>.json.
                    if (dConsulta.__LogPeticion)
                    {
                        string fecha = DateTime.Now.ToString("dd.MM.yyyy");
                        string hora = DateTime.Now.ToString("dd.MM.yyyy_hh.mm.ss.fff");
                        // The backslash is mixed with the forward slashes used elsewhere; Windows
                        // accepts both separators.
                        string logJson = carpetaPeticion + fecha + "\\";
                        if (!Directory.Exists(logJson))
                        {
                            Directory.CreateDirectory(logJson);
                        }

                        logJson = logJson + hora + ".json";


                        FilaLogPeticion filaLog = new FilaLogPeticion()
                        {
                            Controlador = dConsulta.__Controlador,
                            Vista = dConsulta.__Vista,
                            Tiempo = (TiempoPeticion.Tiempo().Subtract(Inicio)).TotalSeconds.ToString(),
                            IdUsuario = dConsulta.__IdUsuario,
                            SP = dConsulta.SPNombreReal,
                            Estatus = "Exitoso",
                            EstatusConexion = ConLocal.State.ToString(),
                            ServerVersion = ConLocal.ServerVersion,
                            Momento = hora
                        };
                        LogTXT.Crear(logPeticion, tiempoPeticion.GenerarLinea(filaLog));
                        // Newtonsoft.Json serializes public members by default, so the internal
                        // SPNombreReal is not written, but every DatosReceptor value is.
                        LogJSON.Crear(logJson, dConsulta);
                    }

                    return datosRespuesta;
                }
                catch (Exception ex)
                {
                    // "-2" marks any exception, such as a connection failure, an unknown SP id, an
                    // invalid log path or an empty status table.
                    datosRespuesta.bandera = "-2";
                    datosRespuesta.mensaje = ex.Message;
                    if (GeneraLog)
                    {
                        List<string> mensajes = new List<string>();
                        mensajes.Add("/******************************************************************/");
                        mensajes.Add("Fecha -> " + DateTime.Now.ToString("dd.MM.yyyy_hh.mm.ss.fff"));

                        mensajes.Add("=======Sp=======");
                        mensajes.Add(dConsulta.SPNombreReal);

                        mensajes.Add("=======Parametros=======");
                        mensajes.Add("");
                        foreach (KeyValuePair<string, string> item in dConsulta.DatosReceptor)
                        {
                            mensajes.Add(item.Key + " -> " + item.Value);
                        }
                        mensajes.Add("=======OpcionTD=======");
                        mensajes.Add(dConsulta.opcionTD.ToString());
                        mensajes.Add("");

                        mensajes.Add("=============Mensaje del error=============");
                        mensajes.Add(ex.Message);
                        mensajes.Add("");

                        mensajes.Add("=============Estatus de la conexion=============");
                        // State of the connection at the moment of failure, read before finally
                        // closes it.
                        mensajes.Add(ConLocal.State.ToString());
                        mensajes.Add("");

                        mensajes.Add("=============Numero de la linea=============");
                        // LineNumber returns 0 when the stack trace does not end in a number.
                        mensajes.Add(ex.LineNumber().ToString());
                        mensajes.Add("");

                        mensajes.Add("/******************************************************************/");
                        LogTXT.Crear(log, mensajes);
                    }
                    // When excepcion is true, the caller gets the exception instead of bandera
                    // "-2". The error log above has already been written, and finally still closes
                    // the connection.
                    if (excepcion)
                    {
                        throw ex;
                    }
                    return datosRespuesta;
                }
                finally
                {
                    // Runs on every path, including the early returns; the using block then
                    // disposes the connection.
                    ConLocal.Close();
                }
            }
        }

        /// <summary>
        /// Ejecuta un Sp que se encuenra en la base de datos de Acceso
        /// </summary>
        /// <param name="dConsulta">Objecto con grupo de peticiones del sp</param>
        public Estructuras.DatosRespuesta ProcesarConsulta_TablaSP_TablaRespuesta(Estructuras.DatosConsulta dConsulta)
        {
            // The overloads without excepcion pass false, so errors come back as bandera "-2"
            // instead of being thrown.
            return ProcesarDatos(dConsulta, Opcion_Consulta.TablaSP, Opcion_Busqueda_Resultado.TablaRespuesta, false);
        }
        /// <summary>
        /// There are twelve overloads: one for each pair of Opcion_Consulta and
        /// Opcion_Busqueda_Resultado used here, each with and without excepcion.
        /// </summary>
        public Estructuras.DatosRespuesta ProcesarConsulta_TablaSP_TablaRespuesta(Estructuras.DatosConsulta dConsulta, bool excepcion)
        {
            return ProcesarDatos(dConsulta, Opcion_Consulta.TablaSP, Opcion_Busqueda_Resultado.TablaRespuesta, excepcion);
        }
        public Estructuras.DatosRespuesta ProcesarConsulta_SinTablaSP_TablaRespuesta(Estructuras.DatosConsulta dConsulta)
        {
            return ProcesarDatos(dConsulta, Opcion_Consulta.SinTablaSP, Opcion_Busqueda_Resultado.TablaRespuesta, false);
        }
        public Estructuras.DatosRespuesta ProcesarConsulta_SinTablaSP_TablaRespuesta(Estructuras.DatosConsulta dConsulta, bool excepcion)
        {
            return ProcesarDatos(dConsulta, Opcion_Consulta.SinTablaSP, Opcion_Busqueda_Resultado.TablaRespuesta, excepcion);
        }
        public Estructuras.DatosRespuesta ProcesarConsulta_TablaSP_SinTablaRespuesta(Estructuras.DatosConsulta dConsulta)
        {
            return ProcesarDatos(dConsulta, Opcion_Consulta.TablaSP, Opcion_Busqueda_Resultado.SinTablaRespuesta, false);
        }
        public Estructuras.DatosRespuesta ProcesarConsulta_TablaSP_SinTablaRespuesta(Estructuras.DatosConsulta dConsulta, bool excepcion)
        {
            return ProcesarDatos(dConsulta, Opcion_Consulta.TablaSP, Opcion_Busqueda_Resultado.SinTablaRespuesta, excepcion);
        }
        public Estructuras.DatosRespuesta ProcesarConsulta_SinTablaSP_SinTablaRespuesta(Estructuras.DatosConsulta dConsulta)
        {
            return ProcesarDatos(dConsulta, Opcion_Consulta.SinTablaSP, Opcion_Busqueda_Resultado.SinTablaRespuesta, false);
        }
        public Estructuras.DatosRespuesta ProcesarConsulta_SinTablaSP_SinTablaRespuesta(Estructuras.DatosConsulta dConsulta, bool excepcion)
        {
            return ProcesarDatos(dConsulta, Opcion_Consulta.SinTablaSP, Opcion_Busqueda_Resultado.SinTablaRespuesta, excepcion);
        }
        public Estructuras.DatosRespuesta ProcesarConsulta_TablaSP_TablaRespuestaOpcional(Estructuras.DatosConsulta dConsulta)
        {
            return ProcesarDatos(dConsulta, Opcion_Consulta.TablaSP, Opcion_Busqueda_Resultado.TablaRespuestaOpcional, false);
        }
        public Estructuras.DatosRespuesta ProcesarConsulta_TablaSP_TablaRespuestaOpcional(Estructuras.DatosConsulta dConsulta, bool excepcion)
        {
            return ProcesarDatos(dConsulta, Opcion_Consulta.TablaSP, Opcion_Busqueda_Resultado.TablaRespuestaOpcional, excepcion);
        }
        public Estructuras.DatosRespuesta ProcesarConsulta_SinTablaSP_TablaRespuestaOpcional(Estructuras.DatosConsulta dConsulta)
        {
            return ProcesarDatos(dConsulta, Opcion_Consulta.SinTablaSP, Opcion_Busqueda_Resultado.TablaRespuestaOpcional, false);
        }
        public Estructuras.DatosRespuesta ProcesarConsulta_SinTablaSP_TablaRespuestaOpcional(Estructuras.DatosConsulta dConsulta, bool excepcion)
        {
            return ProcesarDatos(dConsulta, Opcion_Consulta.SinTablaSP, Opcion_Busqueda_Resultado.TablaRespuestaOpcional, excepcion);
        }
        /// <summary>
        /// Both paths are made absolute, and the request path must start with RutaLog/log/
        /// (compared case-insensitively), otherwise it throws. Example: an __IdUsuario of "../../x"
        /// resolves outside that folder and throws. The path is returned exactly as given, not in
        /// its resolved form.
        /// </summary>
        private string RutaDentroDeLog(string ruta)
        {
            string baseLog = Path.GetFullPath(RutaLog + "/log/");
            string completa = Path.GetFullPath(ruta);
            if (!completa.StartsWith(baseLog, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("La ruta del log no es valida");
            }
            return ruta;
        }
        /// <summary>
        /// Busqueda del SP.
        /// </summary>
        /// <param name="Id">Solicitud del SP</param>
        protected string SPbase(string Id)
        {
            try
            {
                string Sp = "";
                Estructuras.DatosRespuesta datosRespuesta = new Estructuras.DatosRespuesta();

                if (_listaSP.ContainsKey(Id))
                {
                    Sp = _listaSP[Id];
                }
                else
                {
                    // The cache is replaced before the query, so a failed reload leaves an empty
                    // cache and the next call retries.
                    _listaSP = new Dictionary<string, string>();
                    // Runs without excepcion, so a failure shows up as a bandera other than "0"
                    // and is turned into ResponseException. Any recognised status table has
                    // already been removed, so Tables[0] is the catalog.
                    datosRespuesta = ProcesarConsulta_SinTablaSP_TablaRespuestaOpcional(
                        new Estructuras.DatosConsulta()
                        {
                            DatosReceptor = new Dictionary<string, string>() { { "opcion", "todos" } },
                            Ejecutar = "procedimientosAlmacenados_CRUD",
                            opcionTD = Estructuras.Opcion_Estructura_Datos.T
                        }
                    );
                    if (datosRespuesta.bandera != "0")
                    {
                        throw new Excepciones.ResponseException(datosRespuesta.mensaje);
                    }
                    if (datosRespuesta.tablas.Tables.Count == 0)
                    {
                        throw new Exception("La consulta a la tabla de procedimientos almacenados no continene alguna respuesta de los sp");
                    }
                    DataTable _dataTable = datosRespuesta.tablas.Tables[0];
                    foreach (DataRow row in _dataTable.Rows)
                    {
                        // Each row needs idSP and procedimientoAlmacenado columns. A repeated idSP
                        // makes Add throw and leaves a partly filled cache, which a later miss
                        // rebuilds.
                        _listaSP.Add(row["idSP"]?.ToString(), row["procedimientoAlmacenado"]?.ToString());
                    }
                    if (_listaSP.ContainsKey(Id))
                    {
                        Sp = _listaSP[Id];
                    }
                    else
                    {
                        throw new Excepciones.SpNotFoundException("La tabla SP no contiene el sp que solicito");
                    }
                }
                return Sp;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
