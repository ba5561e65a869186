namespace ModeloDatos
{
    public class categoria
    {
    }
}
