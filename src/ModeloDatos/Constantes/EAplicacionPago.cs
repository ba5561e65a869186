namespace ModeloDatos
{
    /// <summary>
    /// Valores de movimientos_detalle.aplicacionPago
    /// </summary>
    public enum EAplicacionPago
    {
        // Línea que aplica un movimiento bancario en un movimiento vario
        INGRESO = 17
    }
}
