/*
 * Runs the procedure named in Ejecutar directly, with no status table required, so bandera is "0"
 * unless an exception occurs.
 */
using CyleVo.Estructuras;

namespace CyleVo
{
    class EjecutarSP : EjecutarSPRespuesta
    {
        public DatosRespuesta ProcesarDatos(DatosConsulta dConsulta)
        {
            return ProcesarConsulta_SinTablaSP_SinTablaRespuesta(dConsulta);
        }
    }
}
