namespace ModeloDatos
{
    /// <summary>
    /// Valores de movimientos_por_grupo.tipo
    /// </summary>
    public enum TipoImputacion
    {
        Comprobantes = 3
    }
}
