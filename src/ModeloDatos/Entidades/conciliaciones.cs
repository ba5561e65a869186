namespace ModeloDatos
{
    public class conciliaciones
    {
    }
}
