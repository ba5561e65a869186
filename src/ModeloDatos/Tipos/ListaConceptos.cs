/*
 * Listing row for one concept with display names for related records. Tipo and Uso are short
 * codes, MontoBase is nullable, and Data is a raw string that this class does not parse.
 */
namespace ModeloDatos.Tipos
{
    public class ListaConceptos
    {
        public int ID { get; set; }
        public string Nombre { get; set; }
        public short Tipo { get; set; }
        public string NombreConvenio { get; set; }
        public string NombreSindicato { get; set; }
        public decimal? MontoBase { get; set; }
        public string Origen { get; set; }
        public bool Activo { get; set; }
        public short Uso { get; set; }
        public int IdAdministracion { get; set; }
        public string Data { get; set; }
    }
}
