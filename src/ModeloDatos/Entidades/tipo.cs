namespace ModeloDatos
{
    public class tipo
    {
    }
}
