/*
 * Concept and period as text, plus a decimal amount.
 */
namespace ModeloDatos.Tipos
{
    public class TCobranzaPorConcepto
    {
        public string Concepto { get; set; }
        public string Periodo { get; set; }
        public decimal Importe { get; set; }
    }
}
