namespace ModeloDatos
{
    public class obras_sociales
    {
    }
}
