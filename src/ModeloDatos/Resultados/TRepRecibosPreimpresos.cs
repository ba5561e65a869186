/*
 * Three strings, ID_UNIDAD, NombreUnidad and Propietario, with a decimal Importe.
 */
namespace ModeloDatos
{
    public class TRepRecibosPreimpresos
    {
        public string ID_UNIDAD { get; set; }
        public string NombreUnidad { get; set; }
        public string Propietario { get; set; }
        public decimal Importe { get; set; }
    }
}
