/*
 * Listing row with a numeric code and three text fields, including the status code.
 */
namespace ModeloDatos.Tipos
{
    public class ProveedorListado
    {
        public int CD_PROVEEDOR { get; set; }
        public string DS_PROVEED_NOMBRE { get; set; }
        public string DS_PROVEED_CUIT { get; set; }
        public string CD_PROVEED_ESTADO { get; set; }
    }
}
