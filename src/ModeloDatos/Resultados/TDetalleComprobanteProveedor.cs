namespace ModeloDatos
{
    public class TDetalleComprobanteProveedor
    {
    }
}
