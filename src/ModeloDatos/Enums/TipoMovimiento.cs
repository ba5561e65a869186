namespace ModeloDatos.Enums
{
    /// <summary>
    /// Tipo de listado de movimientos_por_cuenta_2 (tipoMov; -1 todos)
    /// </summary>
    public enum TipoMovimiento
    {
        Caja = 0,
        Cuenta = 1
    }
}
