namespace ModeloDatos
{
    public class TPagoProveedor
    {
    }
}
