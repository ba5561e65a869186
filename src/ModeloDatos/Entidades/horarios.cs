namespace ModeloDatos
{
    public class horarios
    {
    }
}
