namespace ModeloDatos.Tipos
{
    public class ListaConceptos
    {
    }
}
