namespace ModeloDatos
{
    public static class MensajesAplicacionValores
    {
        // Comienzo del ID_VALOR de los valores de banco ("BD-banco-número")
        public const string CAJA_VALORES_ID_FILTRO_MOVIMIENTO_BANCARIO = "BD-";
    }
}
