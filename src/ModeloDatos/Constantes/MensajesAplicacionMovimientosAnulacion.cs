/*
 * Texts for annulment descriptions; the second ends with a dash and a space, so it reads as a
 * prefix.
 */
namespace ModeloDatos
{
    public static class MensajesAplicacionMovimientosAnulacion
    {
        public const string ANULAR_MOVIMIENTOS_EXISTENTE_EGRESO = "Egreso por anulacion.";
        public const string ANULAR_MOVIMIENTO_INGRESO_EGRESO = "Anulacion de movimiento de ingreso/egreso - ";
    }
}
