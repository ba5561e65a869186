/*
 * Detail line tied to a liquidation by IdLiquidacion and numbered by Linea. MontoNeto is stored
 * alongside MontoBruto and TotalDescuento rather than derived from them.
 */
namespace ModeloDatos.Tipos
{
    public class TLiquidacionDetalle
    {
        public int IdLiquidacion { get; set; }
        public int Linea { get; set; }
        public int IdConcepto { get; set; }
        public string NombreConcepto { get; set; }
        public decimal MontoBruto { get; set; }
        public decimal PorcentajeDescuento { get; set; }
        public decimal TotalDescuento { get; set; }
        public decimal MontoNeto { get; set; }
    }
}
