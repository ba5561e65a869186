namespace ModeloDatos
{
    public class seguros
    {
    }
}
