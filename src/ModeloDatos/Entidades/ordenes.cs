namespace ModeloDatos
{
    public class ordenes
    {
    }
}
