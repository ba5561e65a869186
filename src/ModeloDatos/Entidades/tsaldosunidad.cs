namespace ModeloDatos
{
    public class tsaldosunidad
    {
    }
}
