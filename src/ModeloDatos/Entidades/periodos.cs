namespace ModeloDatos
{
    public class periodos
    {
    }
}
