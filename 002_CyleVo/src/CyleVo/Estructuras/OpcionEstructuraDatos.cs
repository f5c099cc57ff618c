namespace CyleVo.Estructuras
{
    /// <summary>
    /// Opciones de salida que especifican el FORMATO del resultado de la operación.
    /// </summary>
    public enum OpcionEstructuraDatos
    {
        /// <summary>
        /// Opción que indica formato Texto.
        /// </summary>
        T = 0,
        /// <summary>
        /// Opción que indica formato Delimitado.
        /// </summary>
        D = 1,
        /// <summary>
        /// Opción que indica formato JSON.
        /// </summary>
        JSON = 4,
        /// <summary>
        /// Opción que indica Formato JSONS (otro tipo en el que también coloca el tipo de dato)
        /// </summary>
        JSONS = 3,
        /// <summary>
        /// Opción que indica formato JSON ligero.
        /// </summary>
        LightJSON = 5
    }
}
