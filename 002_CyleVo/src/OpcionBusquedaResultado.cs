namespace CyleVo
{
    /// <summary>
    /// Determina el comportamiento esperado del objeto que contiene los resultados provenientes de 
    /// la operación ejecutada. 
    /// </summary>
    public enum OpcionBusquedaResultado
    {
        /// <summary>
        /// El objeto que contiene los resultados deberá contener al menos una tabla en la
        /// respuesta que indique si la operación finalizó con éxito.
        /// </summary>
        TablaRespuesta,
        /// <summary>
        /// El objeto que contiene los resultados no deberá contener ninguna tabla en la 
        /// respuesta, indicando que la operación finalizó con éxito.
        /// </summary>
        SinTablaRespuesta,
        /// <summary>
        /// El objeto que contiene los resultados podrá o no contener una tabla en la respuesta.
        /// </summary>
        TablaRespuestaOpcional
    }
}
