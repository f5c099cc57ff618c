/*
 * Declares two option enums: result-table expectation (required, absent or optional, with fixed
 * numeric values) and query kind.
 */
using System.Data.SqlClient;
using Newtonsoft.Json;
using CyleVo.Estructuras;
using CyleVo.Log;

namespace CyleVo
{
    public enum Opcion_Busqueda_Resultado
    {
        TablaRespuesta = 0,
        SinTablaRespuesta = 1,
        TablaRespuestaOpcional = 2
    }

    public enum Opcion_Consulta
    {
        TablaSP,
        SinTablaSP
    }
}
