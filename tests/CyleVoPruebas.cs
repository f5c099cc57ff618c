/*
 * Integration tests for BaseDatos_MVC and EjecutarSPRespuesta, run as real stored procedure calls
 * through the configurator connection. Most requests come from MenuUsuario, whose id "15" is
 * resolved through the procedure table to menu_CRUD. The tests cover the four output formats,
 * whether the table carrying bandera and mensaje is required, optional or ignored, and the -1 and
 * -2 error codes. They also cover rethrowing when the second argument is true, and the error and
 * request logs written under a log folder. CarpetaNueva and CorrerPrograma are public so
 * ConexionesPruebas can run compiled programs in isolated folders too.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using CyleVo;
using CyleVo.Estructuras;
using CyleVo.Excepciones;
using CyleVo.Log;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Pruebas
{
    // Corren contra el stand-in de SQL Server (stubs/SqlServer/start) y sus bases de MariaDB.
    public class CyleVoPruebas
    {
        public static readonly DatosConexionSQL Configurador = new DatosConexionSQL("127.0.0.1", "erpConfigurador", "usuario_app", "<CONTRASEÑA>");

        /// <summary>
        /// Base id is fixed at "20", so expected messages read "en la base 20". The
        /// double-underscore fields build the log paths checked below: system name, then user for
        /// error logs, or system, controller, view and user for request logs.
        /// </summary>
        public static DatosConsulta MenuUsuario(string idUsuario, Opcion_Estructura_Datos opcionTD)
        {
            return new DatosConsulta
            {
                DatosReceptor = new Dictionary<string, string>() { { "opcion", "MENU_USUARIO" }, { "idUsuario", idUsuario }, { "idBaseErp", "20" } },
                Ejecutar = "15",
                opcionTD = opcionTD,
                __IdUsuario = idUsuario,
                __NombreSistema = "Pruebas",
                __Controlador = "Nomina",
                __Vista = "AltaEmpleado"
            };
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens. Each test therefore gets its own
        /// folder and never reads another test's log files.
        /// </summary>
        public static string CarpetaNueva()
        {
            string carpeta = Path.Combine(Path.GetTempPath(), "cylevo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(carpeta);
            return carpeta;
        }

        /// <summary>
        /// Runs the dll copied next to the tests with the server address as its only argument. It
        /// returns everything the program printed, and a nonzero exit code fails the calling test.
        /// </summary>
        public static string CorrerPrograma(string dll, string carpeta)
        {
            ProcessStartInfo inicio = new ProcessStartInfo("dotnet") { WorkingDirectory = carpeta, RedirectStandardOutput = true };
            inicio.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
            inicio.ArgumentList.Add("127.0.0.1");
            using (Process proceso = Process.Start(inicio))
            {
                // Standard output is read to the end before WaitForExit. Waiting first could block
                // forever once the child fills the redirected pipe.
                string salida = proceso.StandardOutput.ReadToEnd();
                proceso.WaitForExit();
                Assert.Equal(0, proceso.ExitCode);
                return salida;
            }
        }

        [Fact]
        public void Ejecutar_BuscaElIdEnLaTablaDeProcedimientosYQuitaLaTablaRespuesta()
        {
            // menu_CRUD returns three tables, and Ejecutar consumes the first as the response
            // table. Here bandera and mensaje come from it and two data tables remain. The
            // SinTablaRespuesta test below shows all three.
            DatosRespuesta respuesta = new BaseDatos_MVC(Configurador).Ejecutar(MenuUsuario("132", Opcion_Estructura_Datos.T));

            Assert.Equal("0", respuesta.bandera);
            Assert.Equal("Menu del usuario 132 en la base 20", respuesta.mensaje);
            Assert.Equal(2, respuesta.tablas.Tables.Count);
            Assert.Equal("Nomina", respuesta.tablas.Tables[0].Rows[0]["nombre"]);
            Assert.Equal(3, respuesta.tablas.Tables[1].Rows.Count);
            Assert.Equal("Contabilidad/Polizas", respuesta.tablas.Tables[1].Rows[2]["ruta"]);
        }

        [Fact]
        public void Ejecutar_FormatosDJsonJsons()
        {
            BaseDatos_MVC bd = new BaseDatos_MVC(Configurador);

            // Format D keeps only the first row of the first data table as a dictionary and leaves
            // tablas null. The numeric column arrives boxed as a long, hence 1L.
            DatosRespuesta d = bd.Ejecutar(MenuUsuario("132", Opcion_Estructura_Datos.D));
            Assert.Null(d.tablas);
            Assert.Equal(2, d.DatosEnvio.Count);
            Assert.Equal(1L, d.DatosEnvio["idModulo"]);
            Assert.Equal("Nomina", d.DatosEnvio["nombre"]);

            // Format JSON keys each data table as "Table1", "Table2", and so on, starting after
            // the removed response table. Each entry holds a "campos" list of column names and a
            // "datos" list of row dictionaries.
            DatosRespuesta json = bd.Ejecutar(MenuUsuario("132", Opcion_Estructura_Datos.JSON));
            Dictionary<string, object> tabla2 = (Dictionary<string, object>)json.DatosEnvioJson["Table2"];
            Assert.Equal<IEnumerable<string>>(new[] { "Table1", "Table2" }, json.DatosEnvioJson.Keys);
            Assert.Equal(new List<string> { "idMenu", "idModulo", "nombre", "ruta" }, (List<string>)tabla2["campos"]);
            Assert.Equal("Polizas", ((List<Dictionary<string, object>>)tabla2["datos"])[2]["nombre"]);

            // Format JSONS has the same shape as JSON, but serialized into one string.
            DatosRespuesta jsons = bd.Ejecutar(MenuUsuario("132", Opcion_Estructura_Datos.JSONS));
            JObject leido = JObject.Parse(jsons.JSON_S);
            Assert.Equal("Contabilidad", (string)leido["Table1"]["datos"][1]["nombre"]);
            Assert.Equal("ruta", (string)leido["Table2"]["campos"][3]);
            Assert.Equal(3, ((JArray)leido["Table2"]["datos"]).Count);
        }

        [Fact]
        public void Ejecutar_DatosPeticionConElFormatoComoTexto()
        {
            BaseDatos_MVC bd = new BaseDatos_MVC(Configurador);
            // DatosPeticion carries the format as text, and the match ignores case ("d", "Json").
            // The unknown "xml" falls back to the dictionary JSON form and leaves JSON_S null.
            Func<string, DatosRespuesta> pedir = opcionTD => bd.Ejecutar(new DatosPeticion
            {
                DatosReceptor = MenuUsuario("132", Opcion_Estructura_Datos.T).DatosReceptor,
                Ejecutar = "15",
                opcionTD = opcionTD
            });

            Assert.Equal(2, pedir("T").tablas.Tables.Count);
            Assert.Equal("Nomina", pedir("d").DatosEnvio["nombre"]);
            Assert.Equal(2, pedir("Json").DatosEnvioJson.Count);
            Assert.Equal(2, JObject.Parse(pedir("JSONS").JSON_S).Count);
            DatosRespuesta otra = pedir("xml");
            Assert.Equal(2, otra.DatosEnvioJson.Count);
            Assert.Null(otra.JSON_S);
        }

        [Fact]
        public void SinTablaSP_EjecutaElProcedimientoPorSuNombre()
        {
            // Ejecutar_SinTablaSP takes the procedure's own name instead of an id from the
            // procedure table. Format "d" returns the first row of base "11".
            DatosRespuesta respuesta = new BaseDatos_MVC(Configurador).Ejecutar_SinTablaSP_TablaRespuestaOpcional(new DatosPeticion
            {
                DatosReceptor = new Dictionary<string, string>() { { "opcion", "datosBase" }, { "idBasesERP", "11" } },
                Ejecutar = "basesERP_CRUD",
                opcionTD = "d"
            });

            Assert.Equal("0", respuesta.bandera);
            Assert.Equal("erpSistema", respuesta.DatosEnvio["baseSQL"]);
            Assert.Equal("127.0.0.1", respuesta.DatosEnvio["servidor"]);
        }

        [Fact]
        public void TablaRespuestaRequerida()
        {
            // Each call uses a different procedure shape against the variants that demand a
            // response table.
            EjecutarSPRespuesta sp = new EjecutarSPRespuesta(Configurador);
            DatosConsulta sinTablas = MenuUsuario("132", Opcion_Estructura_Datos.T);
            sinTablas.DatosReceptor["opcion"] = "OTRA";
            sinTablas.Ejecutar = "menu_CRUD";
            DatosConsulta menu = MenuUsuario("132", Opcion_Estructura_Datos.T);
            menu.Ejecutar = "menu_CRUD";

            // Option "OTRA" makes menu_CRUD return no tables at all, which the required mode
            // reports as -1.
            DatosRespuesta ninguna = sp.ProcesarConsulta_SinTablaSP_TablaRespuesta(sinTablas);
            DatosRespuesta sinBandera = sp.ProcesarConsulta_SinTablaSP_TablaRespuesta(new DatosConsulta
            {
                DatosReceptor = new Dictionary<string, string>() { { "opcion", "todos" } },
                Ejecutar = "procedimientosAlmacenados_CRUD"
            });
            DatosRespuesta conBandera = sp.ProcesarConsulta_TablaSP_TablaRespuesta(MenuUsuario("132", Opcion_Estructura_Datos.T));
            // A response table with only bandera is accepted, and the missing mensaje becomes
            // "--".
            DatosRespuesta soloBandera = sp.ProcesarConsulta_SinTablaSP_TablaRespuesta(new DatosConsulta { Ejecutar = "prueba_soloBandera" });

            Assert.Equal(("-1", "No se encotraron tablas de respuesta"), (ninguna.bandera, ninguna.mensaje));
            Assert.Equal(("-1", "El sp no contiene la tabla respuesta"), (sinBandera.bandera, sinBandera.mensaje));
            Assert.Equal("0", conBandera.bandera);
            Assert.Equal(2, conBandera.tablas.Tables.Count);
            Assert.Equal(("-1", "--"), (soloBandera.bandera, soloBandera.mensaje));
        }

        [Fact]
        public void SinTablaRespuestaYOpcional_ConservanLasTablas()
        {
            EjecutarSPRespuesta sp = new EjecutarSPRespuesta(Configurador);
            DatosConsulta sinTablas = MenuUsuario("132", Opcion_Estructura_Datos.T);
            sinTablas.DatosReceptor["opcion"] = "OTRA";

            // The SinTablaRespuesta variant ignores the response table, so all three tables are
            // kept and the default "0"/"Respuesta correcta" is returned. The first table still
            // holds the procedure's real mensaje.
            DatosRespuesta todas = sp.ProcesarConsulta_TablaSP_SinTablaRespuesta(MenuUsuario("132", Opcion_Estructura_Datos.T));
            // In optional mode, no tables at all still counts as success with the default message.
            DatosRespuesta ninguna = sp.ProcesarConsulta_TablaSP_TablaRespuestaOpcional(sinTablas);
            // When the first table has no bandera, optional mode returns "0" and "--" and keeps
            // that table as data.
            DatosRespuesta sinBandera = sp.ProcesarConsulta_SinTablaSP_TablaRespuestaOpcional(new DatosConsulta
            {
                DatosReceptor = new Dictionary<string, string>() { { "opcion", "todos" } },
                Ejecutar = "procedimientosAlmacenados_CRUD",
                opcionTD = Opcion_Estructura_Datos.T
            });
            // A table holding only mensaje is read as the response table and removed. Bandera
            // defaults to "0", so the result has no tables.
            DatosRespuesta soloMensaje = sp.ProcesarConsulta_SinTablaSP_TablaRespuestaOpcional(new DatosConsulta { Ejecutar = "prueba_soloMensaje", opcionTD = Opcion_Estructura_Datos.T });
            DatosRespuesta soloBandera = sp.ProcesarConsulta_SinTablaSP_TablaRespuestaOpcional(new DatosConsulta { Ejecutar = "prueba_soloBandera" });

            Assert.Equal(("0", "Respuesta correcta"), (todas.bandera, todas.mensaje));
            Assert.Equal(3, todas.tablas.Tables.Count);
            Assert.Equal("Menu del usuario 132 en la base 20", todas.tablas.Tables[0].Rows[0]["mensaje"]);
            Assert.Equal(("0", "Respuesta correcta"), (ninguna.bandera, ninguna.mensaje));
            Assert.Empty(ninguna.tablas.Tables);
            Assert.Equal(("0", "--"), (sinBandera.bandera, sinBandera.mensaje));
            Assert.Single(sinBandera.tablas.Tables);
            Assert.Equal(("0", "Solo mensaje"), (soloMensaje.bandera, soloMensaje.mensaje));
            Assert.Empty(soloMensaje.tablas.Tables);
            Assert.Equal(("-1", "--"), (soloBandera.bandera, soloBandera.mensaje));
        }

        [Fact]
        public void Errores_BanderaNegativaNoNumericaExcepcionYSpInexistente()
        {
            BaseDatos_MVC bd = new BaseDatos_MVC(Configurador);
            DatosConsulta inexistente = MenuUsuario("132", Opcion_Estructura_Datos.T);
            inexistente.Ejecutar = "noExiste";
            DatosConsulta idSinSp = MenuUsuario("132", Opcion_Estructura_Datos.T);
            idSinSp.Ejecutar = "999";

            // User "5" makes menu_CRUD return bandera -1. A negative flag leaves tablas null and
            // passes the procedure's mensaje through.
            DatosRespuesta negativa = bd.Ejecutar(MenuUsuario("5", Opcion_Estructura_Datos.T));
            // A bandera that is not a number is turned into -1 with a fixed conversion message.
            DatosRespuesta texto = bd.Ejecutar_SinTablaSP_TablaRespuestaOpcional(new DatosConsulta { Ejecutar = "prueba_banderaTexto" });
            // A procedure name the server does not know raises a SqlException. Without the second
            // argument it becomes bandera -2 carrying the exception message.
            DatosRespuesta excepcion = bd.Ejecutar_SinTablaSP_TablaRespuestaOpcional(inexistente);
            // Id "999" has no entry in the procedure table, which is reported as -2 with the
            // SpNotFoundException message.
            DatosRespuesta sinSp = bd.Ejecutar(idSinSp);

            Assert.Equal(("-1", "El usuario 5 no tiene menu en la base 20"), (negativa.bandera, negativa.mensaje));
            Assert.Null(negativa.tablas);
            Assert.Equal(("-1", "El valor de la tabla de respuesta, no puede ser convertido. Bandera no valida."), (texto.bandera, texto.mensaje));
            Assert.Equal(("-2", "Could not find stored procedure 'noExiste'."), (excepcion.bandera, excepcion.mensaje));
            Assert.Equal(("-2", "La tabla SP no contiene el sp que solicito"), (sinSp.bandera, sinSp.mensaje));
            // Passing true makes the same failures throw instead of returning -2.
            Assert.Equal("Could not find stored procedure 'noExiste'.", Assert.Throws<SqlException>(() => bd.Ejecutar_SinTablaSP_TablaRespuestaOpcional(inexistente, true)).Message);
            Assert.Equal("La tabla SP no contiene el sp que solicito", Assert.Throws<SpNotFoundException>(() => bd.Ejecutar(idSinSp, true)).Message);
        }

        [Fact]
        public void LoginRechazado()
        {
            string rutaLog = CarpetaNueva();
            // Connection data the server rejects, plus a log folder. The login failure only
            // happens when Ejecutar runs, not in the constructor.
            BaseDatos_MVC bd = new BaseDatos_MVC("127.0.0.1", "otra", "erpConfigurador", "usuario_app", rutaLog);

            DatosRespuesta respuesta = bd.Ejecutar(MenuUsuario("132", Opcion_Estructura_Datos.T));
            SqlException ex = Assert.Throws<SqlException>(() => bd.Ejecutar(MenuUsuario("132", Opcion_Estructura_Datos.T), true));

            Assert.Equal(("-2", "Login failed for user 'usuario_app'."), (respuesta.bandera, respuesta.mensaje));
            Assert.Equal("Login failed for user 'usuario_app'.", ex.Message);
            // Error logs go to log/<__NombreSistema>/<__IdUsuario>/<day in
            // dd.MM.yyyy>_LogErrores.txt inside the given folder.
            string log = File.ReadAllText(Path.Combine(rutaLog, "log", "Pruebas", "132", DateTime.Now.ToString("dd.MM.yyyy") + "_LogErrores.txt"));
            Assert.Contains("=============Mensaje del error=============\nLogin failed for user 'usuario_app'.\n", log);
        }

        [Fact]
        public void LogDeErrores()
        {
            string rutaLog = CarpetaNueva();
            BaseDatos_MVC bd = new BaseDatos_MVC(Configurador, rutaLog);
            DatosConsulta inexistente = MenuUsuario("5", Opcion_Estructura_Datos.T);
            inexistente.Ejecutar = "noExiste";

            // A -1 flag is logged as an error even though nothing was thrown.
            bd.Ejecutar(MenuUsuario("5", Opcion_Estructura_Datos.T));
            bd.Ejecutar_SinTablaSP_TablaRespuestaOpcional(inexistente);

            string log = File.ReadAllText(Path.Combine(rutaLog, "log", "Pruebas", "5", DateTime.Now.ToString("dd.MM.yyyy") + "_LogErrores.txt"));
            // The log names the resolved procedure, not the id "15". It also lists each parameter
            // as "name -> value", the mensaje and bandera lines, and exception messages under
            // their own header, all separated by "\n".
            Assert.Contains("=======Sp=======\nmenu_CRUD\n", log);
            Assert.Contains("idUsuario -> 5\n", log);
            Assert.Contains("Mensaje ===>El usuario 5 no tiene menu en la base 20\nBandera ===>-1\n", log);
            Assert.Contains("=============Mensaje del error=============\nCould not find stored procedure 'noExiste'.\n", log);
        }

        [Fact]
        public void LogDePeticiones_ExitoYError()
        {
            string rutaLog = CarpetaNueva();
            BaseDatos_MVC bd = new BaseDatos_MVC(Configurador, rutaLog);
            DatosConsulta exito = MenuUsuario("132", Opcion_Estructura_Datos.T);
            exito.__LogPeticion = true;
            // A 60-character view name checks that the request log folder keeps it whole while its
            // column cuts it to 55.
            exito.__Vista = new string('V', 60);
            DatosConsulta error = MenuUsuario("132", Opcion_Estructura_Datos.T);
            error.__LogPeticion = true;
            error.__Vista = exito.__Vista;
            // Base "99" makes the procedure return -1, giving a second request with a different
            // outcome in the same log file.
            error.DatosReceptor["idBaseErp"] = "99";

            Assert.Equal("0", bd.Ejecutar(exito).bandera);
            DatosRespuesta respuesta = bd.Ejecutar(error);

            Assert.Equal(("-1", "El usuario 132 no tiene menu en la base 99"), (respuesta.bandera, respuesta.mensaje));
            // Request logs go to log/<system>/<controller>/<view>/<user>, one line per request, in
            // a daily _SeguimientoPeticiones.txt file.
            string carpeta = Path.Combine(rutaLog, "log", "Pruebas", "Nomina", exito.__Vista, "132");
            string[] lineas = File.ReadAllLines(Path.Combine(carpeta, DateTime.Now.ToString("dd.MM.yyyy") + "_SeguimientoPeticiones.txt"));
            Assert.Equal(2, lineas.Length);
            // Fixed-width columns: "Nomina" padded to 25, the view cut to 55, and "menu_CRUD"
            // padded to 30 with spaces.
            string inicio = "Nomina" + new string(' ', 19) + new string('V', 55) + "menu_CRUD" + new string(' ', 21);
            Assert.StartsWith(inicio, lineas[0]);
            Assert.EndsWith("132  Open      15.00.2000", lineas[0]);
            Assert.StartsWith(inicio, lineas[1]);
            // The failed request's line ends right after the padded user id. The successful one
            // carries more text after it.
            Assert.EndsWith("132  ", lineas[1]);
            // AjustarPalabra pads "7" on the left with "0" to width 3, giving "007".
            Assert.Equal("007", TiempoPeticion.AjustarPalabra("7", 3, "0", Orientacion.Izquierda));
            // Exactly one JSON copy of a request is expected in the folder for the two logged
            // requests.
            string peticion = File.ReadAllText(Assert.Single(Directory.GetFiles(carpeta, "*.json")));
            Assert.Equal("MENU_USUARIO", (string)JObject.Parse(peticion)["DatosReceptor"]["opcion"]);
        }

        [Fact]
        public void ProgramaCyleVo()
        {
            string carpeta = CarpetaNueva();

            JObject respuesta = JObject.Parse(CorrerPrograma("CyleVo.dll", carpeta));

            Assert.Equal("0", (string)respuesta["bandera"]);
            Assert.Equal("Nomina", (string)respuesta["tablas"]["Table1"][0]["nombre"]);
            Assert.Equal(3, ((JArray)respuesta["tablas"]["Table2"]).Count);
            // The program is expected to log under a c:/sam/log path below its working folder. Its
            // system name is "Interno", with the same controller, view and user as MenuUsuario.
            string log = Path.Combine(carpeta, "c:", "sam", "log", "Interno", "Nomina", "AltaEmpleado", "132");
            Assert.StartsWith("Nomina ", File.ReadAllText(Path.Combine(log, DateTime.Now.ToString("dd.MM.yyyy") + "_SeguimientoPeticiones.txt")));
            // The saved request shows the program sent id "15", the same request MenuUsuario
            // builds.
            Assert.Equal("15", (string)JObject.Parse(File.ReadAllText(Assert.Single(Directory.GetFiles(log, "*.json"))))["Ejecutar"]);
        }
    }
}
