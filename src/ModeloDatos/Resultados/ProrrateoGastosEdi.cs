/*
 * Pairs IdConsorcio and NombreConsorcio with two decimals, Porcentaje and Importe.
 */
namespace ModeloDatos
{
    public class ProrrateoGastosEdi
    {
        public int IdConsorcio { get; set; }
        public string NombreConsorcio { get; set; }
        public decimal Porcentaje { get; set; }
        public decimal Importe { get; set; }
    }
}
