namespace ModeloDatos
{
    /// <summary>
    /// Valores de movimientos.tipoDoc
    /// </summary>
    public enum ETipoDocumento
    {
        MOVIMIENTOS_VARIOS_COBRO = 100,
        MOVIMIENTOS_VARIOS_PAGO = 101
    }
}
