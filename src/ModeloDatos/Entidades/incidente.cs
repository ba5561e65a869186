namespace ModeloDatos
{
    public class incidente
    {
    }
}
