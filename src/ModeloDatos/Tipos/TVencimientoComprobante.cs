namespace ModeloDatos.Tipos
{
    public class TVencimientoComprobante
    {
    }
}
