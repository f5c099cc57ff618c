namespace CyleVo
{
    /// <summary>
    /// Determina el tipo de consulta a realizar.
    /// </summary>
    public enum OpcionConsulta
    {
        /// <summary>
        /// Opción que indica que se trabajará sobre tablas en el sistema de BD.
        /// </summary>
        TablaSP,
        /// <summary>
        /// Opción que indica que no se realizarán consultas sobre las tablas del sistema de BD.
        /// </summary>
        SinTablaSP
    }
}
