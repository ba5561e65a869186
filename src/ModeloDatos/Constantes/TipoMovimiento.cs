namespace ModeloDatos
{
    public enum TipoMovimiento
    {
        // movimientos.tipo: 0 ingreso, 1 egreso
        TipoDebito = 0,
        TipoCredito = 1,
        // movimientos.tipoDoc del pago a proveedor
        compra_remito_mayordisponible = 1
    }
}
