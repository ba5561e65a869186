namespace ModeloDatos
{
    /// <summary>
    /// Valores de movimientos_detalle.idConcepto
    /// </summary>
    public static class ConsorcioConcepto
    {
        public const int ConsorcioConceptoCajaMovimientosVarios = -1;
    }
}
