/*
 * Per-unit row with three decimals. The class does not enforce SaldoFinal being SaldoPrevio plus
 * Redondeo.
 */
namespace ModeloDatos.Tipos
{
    public class LineaRedondeo
    {
        public string IdUnidad { get; set; }
        public string NombreUnidad { get; set; }
        public string Detalle { get; set; }
        public decimal SaldoPrevio { get; set; }
        public decimal Redondeo { get; set; }
        public decimal SaldoFinal { get; set; }
    }
}
