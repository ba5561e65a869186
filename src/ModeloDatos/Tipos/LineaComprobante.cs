namespace ModeloDatos.Tipos
{
    public class LineaComprobante
    {
    }
}
