namespace ModeloDatos
{
    public class valores
    {
    }
}
