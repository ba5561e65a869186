/*
 * Texts for bank movement handling: a reconciliation comment for automatic matches against expense
 * entries and a label for applying a movement.
 */
namespace ModeloDatos
{
    public static class MensajesAplicacionMovimientosBancarios
    {
        public const string CONCILIACION_MOVIMIENTO_AUTOMATICO = "Conciliado con aplicación en movimientos varios (egreso).";
        public const string APLICACION_MOVIMIENTO_VALOR = "Aplicación de movimiento bancario";
    }
}
