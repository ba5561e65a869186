namespace ModeloDatos
{
    public class notas_periodo
    {
    }
}
