/*
 * Pairs IdConsorcio and NombreConsorcio with a single decimal Saldo.
 */
namespace ModeloDatos
{
    public class ReporteFinanciero
    {
        public int IdConsorcio { get; set; }
        public string NombreConsorcio { get; set; }
        public decimal Saldo { get; set; }
    }
}
