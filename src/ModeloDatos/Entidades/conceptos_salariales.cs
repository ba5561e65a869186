namespace ModeloDatos
{
    public class conceptos_salariales
    {
    }
}
