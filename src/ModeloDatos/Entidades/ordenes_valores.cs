namespace ModeloDatos
{
    public class ordenes_valores
    {
    }
}
