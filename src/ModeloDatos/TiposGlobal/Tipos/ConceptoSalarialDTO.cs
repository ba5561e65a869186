namespace Tipos.Tipos
{
    public class ConceptoSalarialDTO
    {
    }
}
