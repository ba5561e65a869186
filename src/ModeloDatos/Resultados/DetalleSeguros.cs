/*
 * A plain row pairing a Concepto string with a decimal Monto.
 */
namespace ModeloDatos
{
    public class DetalleSeguros
    {
        public string Concepto { get; set; }
        public decimal Monto { get; set; }
    }
}
