namespace ModeloDatos
{
    public class sitiva
    {
    }
}
