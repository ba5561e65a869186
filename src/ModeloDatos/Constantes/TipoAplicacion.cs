namespace ModeloDatos
{
    /// <summary>
    /// Valores de movimientos_detalle.aplicacionPago
    /// </summary>
    public static class TipoAplicacion
    {
        // Líneas de movimientos bancarios no identificados
        public const int TipoOtrosIngresosVarios = 16;
    }
}
