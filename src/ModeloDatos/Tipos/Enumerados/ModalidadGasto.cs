namespace ModeloDatos.Tipos.Enumerados
{
    /// <summary>
    /// Valores de conceptosfacturacion.modalidad (0 distribuido, 2 ajustes y redondeos)
    /// </summary>
    public static class ModalidadGasto
    {
        public const short Expensas = 1;
    }
}
