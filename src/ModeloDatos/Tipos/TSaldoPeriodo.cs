/*
 * Balance for one period, with the period kept as text.
 */
namespace ModeloDatos.Tipos
{
    public class TSaldoPeriodo
    {
        public string Periodo { get; set; }
        public decimal Saldo { get; set; }
    }
}
