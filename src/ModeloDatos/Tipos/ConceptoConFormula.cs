namespace ModeloDatos.Tipos
{
    public class ConceptoConFormula
    {
    }
}
