namespace ModeloDatos
{
    public class escalas_salariales
    {
    }
}
