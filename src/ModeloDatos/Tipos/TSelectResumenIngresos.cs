/*
 * Income summary row with period, unit id, description and amount; every field except Importe is
 * text.
 */
namespace ModeloDatos.Tipos
{
    public class TSelectResumenIngresos
    {
        public string Periodo { get; set; }
        public string IdUnidad { get; set; }
        public string Descripcion { get; set; }
        public decimal Importe { get; set; }
    }
}
