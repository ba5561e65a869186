/*
 * Numeric id, name and decimal value in a plain settable record.
 */
namespace ModeloDatos.Tipos
{
    public class ConceptoConFormula
    {
        public int Id { get; set; }
        public string Nombre { get; set; }
        public decimal Valor { get; set; }
    }
}
