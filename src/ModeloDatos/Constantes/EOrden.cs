namespace ModeloDatos
{
    /// <summary>
    /// Estados de ordenes.estado; los negativos son de órdenes que no pueden aplicarse
    /// (-2 sobregirada, -3 sin valores, -5 vencida).
    /// </summary>
    public enum EOrden
    {
        NOAPLICADA = 0,
        APLICADA = 1,
        PAGADAPAR = 2,
        RECHAZADA = -4
    }
}
