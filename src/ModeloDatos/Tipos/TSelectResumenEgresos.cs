/*
 * Expense summary row: period, rubro and account as text, with a decimal amount.
 */
namespace ModeloDatos.Tipos
{
    public class TSelectResumenEgresos
    {
        public string Periodo { get; set; }
        public string Rubro { get; set; }
        public string Cuenta { get; set; }
        public decimal Importe { get; set; }
    }
}
