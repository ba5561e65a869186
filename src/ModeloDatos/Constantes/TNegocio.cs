namespace ModeloDatos
{
    public static class TNegocio
    {
        /// <summary>
        /// Tipos de comprobante de una orden de pago (ordenes_comprobantes.tipo_cbte)
        /// </summary>
        public enum TIPO_COMPROBANTE
        {
            Factura = 1,
            Orden_de_Pago = 2,
            Nota_de_Crédito = 3
        }
    }
}
