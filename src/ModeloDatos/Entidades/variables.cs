namespace ModeloDatos
{
    public class variables
    {
    }
}
