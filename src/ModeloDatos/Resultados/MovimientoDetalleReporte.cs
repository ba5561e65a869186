/*
 * One numbered line: Linea, a Descripcion and a decimal Importe.
 */
namespace ModeloDatos
{
    public class MovimientoDetalleReporte
    {
        public int Linea { get; set; }
        public string Descripcion { get; set; }
        public decimal Importe { get; set; }
    }
}
