namespace ModeloDatos
{
    public static class MensajesAplicacionCaja
    {
        // CD_VALOR de los valores de banco
        public const string CAJA_VALORES_MOVIMIENTO_BANCARIO_TIPO = "BD";
    }
}
