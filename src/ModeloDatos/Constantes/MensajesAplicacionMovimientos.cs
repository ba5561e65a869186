/*
 * Descriptions used when saving miscellaneous income and expense movements, one text for each
 * side.
 */
namespace ModeloDatos
{
    public static class MensajesAplicacionMovimientos
    {
        public const string GUARDAR_MOVIMIENTOS_VARIOS_INGRESOS_DESCRIPCION = "Ingresos varios";
        public const string GUARDAR_MOVIMIENTOS_VARIOS_EGRESOS_DESCRIPCION = "Egresos varios";
    }
}
