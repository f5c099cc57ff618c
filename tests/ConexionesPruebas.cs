/*
 * Tests the ConexionesServidor connection builder against live databases. ConexionCreada takes the
 * configurator connection data and a base id, reads that base's connection row and opens a
 * connection to it. The first two tests check the opened base and the two failure cases. The last
 * test saves a menu-tree selection through that connection, then runs the QuaraTro program as a
 * separate process and checks the JSON it prints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConexionesServidor;
using CyleVo.Estructuras;
using CyleVo.Excepciones;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Pruebas
{
    // Corren contra el stand-in de SQL Server (stubs/SqlServer/start) y sus bases de MariaDB.
    public class ConexionesPruebas
    {
        private static readonly DatosConexionSQL Configurador = new DatosConexionSQL("127.0.0.1", "erpConfigurador", "bases", "<PASSWORD>");

        /// <summary>
        /// Builds a "guardarArbolMenu" request for procedure id "11" that asks for the result as a
        /// JSON string. The json text goes to the procedure unchanged.
        /// </summary>
        private static DatosConsulta GuardarArbolMenu(string json)
        {
            return new DatosConsulta
            {
                DatosReceptor = new Dictionary<string, string> { { "opcion", "guardarArbolMenu" }, { "json", json } },
                Ejecutar = "11",
                opcionTD = Opcion_Estructura_Datos.JSONS
            };
        }

        [Fact]
        public void ConexionCreada_LeeLaBaseDelConfiguradorYLaAbre()
        {
            ConexionCreada c = new ConexionCreada(Configurador, "11");

            Assert.Equal("erpSistema", c.DatosBase["baseSQL"]);
            Assert.Equal("sistema", c.DatosBase["usuario"]);
            // The procedure rejects an object instead of an array by returning bandera "-1" with
            // its own message, not by throwing.
            DatosRespuesta respuesta = c.BD_sistema.Ejecutar(GuardarArbolMenu("{}"));
            Assert.Equal(("-1", "El json no es un arreglo"), (respuesta.bandera, respuesta.mensaje));
        }

        [Fact]
        public void ConexionCreada_BaseInexistenteYRespuestaConError()
        {
            // Id "999" has no connection row, so the constructor throws a plain Exception rather
            // than returning an empty connection.
            Exception sinBase = Assert.Throws<Exception>(() => new ConexionCreada(Configurador, "999"));
            // With these credentials the procedure table lookup for id "11" finds nothing, and the
            // constructor lets the ResponseException escape.
            ResponseException conError = Assert.Throws<ResponseException>(() => new ConexionCreada(new DatosConexionSQL("127.0.0.1", "erpSistema", "sistema", "Sistema.11"), "11"));

            Assert.Equal("No existen datos de la base de datos", sinBase.Message);
            Assert.Equal("La tabla SP no contiene el sp que solicito", conError.Message);
        }

        [Fact]
        public void ProgramaConexiones()
        {
            ConexionCreada c = new ConexionCreada(Configurador, "11");
            // Seeds row GLAZA01 with seleccionado 7 before the program runs, so the later read
            // shows what the program does to existing selections.
            Assert.Equal("0", c.BD_sistema.Ejecutar(GuardarArbolMenu("[{\"seleccionado\":7,\"idSysEmpresas\":10,\"idSysCPCentroCosto\":\"GLAZA01\",\"idBaseERP\":20,\"idPerfil\":19}]")).bandera);

            JObject respuesta = JObject.Parse(CyleVoPruebas.CorrerPrograma("QuaraTro.dll", CyleVoPruebas.CarpetaNueva()));

            Assert.Equal(("0", "Se guardaron 8 elementos"), ((string)respuesta["bandera"], (string)respuesta["mensaje"]));
            // JSON_S is itself a JSON string inside the printed response, so it is parsed a second
            // time.
            JArray guardados = (JArray)JObject.Parse((string)respuesta["JSON_S"])["Table1"]["datos"];
            Assert.Equal(8, guardados.Count);
            // The seeded value 7 is expected back as 0, and GLAGE02 as 1, after the program saves
            // its 8 elements.
            Assert.Equal(0, (int)guardados.Single(f => (string)f["idSysCPCentroCosto"] == "GLAZA01")["seleccionado"]);
            Assert.Equal(1, (int)guardados.Single(f => (string)f["idSysCPCentroCosto"] == "GLAGE02")["seleccionado"]);
        }
    }
}
