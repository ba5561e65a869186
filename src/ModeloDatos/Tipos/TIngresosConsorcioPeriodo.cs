/*
 * Period text with a decimal total; TResumenEgresosConSaldo holds a list of these.
 */
namespace ModeloDatos.Tipos
{
    public class TIngresosConsorcioPeriodo
    {
        public string Periodo { get; set; }
        public decimal Importe { get; set; }
    }
}
