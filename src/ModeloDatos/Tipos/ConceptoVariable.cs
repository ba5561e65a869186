/*
 * Id, name, description and an EsConcepto flag, all freely settable.
 */
namespace ModeloDatos.Tipos
{
    public class ConceptoVariable
    {
        public bool EsConcepto { get; set; }
        public int ID { get; set; }
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
    }
}
