/*
 * Defines the output-format enum with explicit values, and a request type that carries the format
 * as raw text.
 */
namespace CyleVo.Estructuras
{
    public enum Opcion_Estructura_Datos
    {
        T = 0,
        D = 1,
        JSON = 4,
        JSONS = 3
    }

    public class DatosPeticion:DatosConsulta
    {
        public string opcionTD { get; set; }

        public DatosPeticion() { }        
    }
}
