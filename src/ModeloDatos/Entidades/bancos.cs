namespace ModeloDatos
{
    public class bancos
    {
    }
}
