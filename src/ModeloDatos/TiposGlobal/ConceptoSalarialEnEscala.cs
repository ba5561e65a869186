/*
 * Concept with an Id and a Nombre, whose Monto stays null when unset.
 */
namespace Tipos
{
    public class ConceptoSalarialEnEscala
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public decimal? Monto { get; set; }
    }
}
