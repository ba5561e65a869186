/*
 * One row: a unit id, an integer CD_CONSORCIO and its summed decimal total.
 */
namespace ModeloDatos.Tipos
{
    public class TotalesUnidadesBanco
    {
        public string ID_UNIDAD { get; set; }
        public int CD_CONSORCIO { get; set; }
        public decimal totalSumado { get; set; }
    }
}
