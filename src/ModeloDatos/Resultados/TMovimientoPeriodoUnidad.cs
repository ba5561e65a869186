/*
 * A flat row of ids and a decimal sumaImporte; idUnidad is a string and idConcepto the only
 * nullable id.
 */
namespace ModeloDatos
{
    public class TMovimientoPeriodoUnidad
    {
        public string idUnidad { get; set; }
        public int idMovimiento { get; set; }
        public int idCbteDetalle { get; set; }
        public int idRecibo { get; set; }
        public int? idConcepto { get; set; }
        public int idGrupo { get; set; }
        public decimal sumaImporte { get; set; }
    }
}
