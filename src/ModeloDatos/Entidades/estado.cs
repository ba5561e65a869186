namespace ModeloDatos
{
    public class estado
    {
    }
}
