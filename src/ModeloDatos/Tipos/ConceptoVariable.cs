namespace ModeloDatos.Tipos
{
    public class ConceptoVariable
    {
    }
}
