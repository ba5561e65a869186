namespace ModeloDatos
{
    public class ordenes_comprobantes
    {
    }
}
