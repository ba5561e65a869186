/*
 * Same shape as ConceptoSalarialEnEscala: Id, Nombre and nullable Monto.
 */
namespace Tipos.Tipos
{
    public class ConceptoSalarialDTO
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public decimal? Monto { get; set; }
    }
}
