/*
 * Id and line number with a decimal Saldo in a plain settable record.
 */
namespace ModeloDatos.Tipos
{
    public class TComprobacionPago
    {
        public int Id { get; set; }
        public int Linea { get; set; }
        public decimal Saldo { get; set; }
    }
}
