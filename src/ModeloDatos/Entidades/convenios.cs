namespace ModeloDatos
{
    public class convenios
    {
    }
}
