namespace ModeloDatos
{
    public class personas
    {
    }
}
