namespace ModeloDatos
{
    /// <summary>
    /// Valores de anulaciones.tipo
    /// </summary>
    public enum TipoTransaccionReferencia
    {
        T_PROVE_CBTES_DETALLE = 3
    }
}
