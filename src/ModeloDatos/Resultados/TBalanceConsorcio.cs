/*
 * A row keyed by a Cuenta string; Saldo is stored as given, not computed.
 */
namespace ModeloDatos
{
    public class TBalanceConsorcio
    {
        public string Cuenta { get; set; }
        public decimal Ingresos { get; set; }
        public decimal Egresos { get; set; }
        public decimal Saldo { get; set; }
    }
}
