namespace ModeloDatos
{
    public class liquida_grupos
    {
    }
}
