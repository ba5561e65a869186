namespace ModeloDatos
{
    public class consorcios
    {
    }
}
