namespace ModeloDatos
{
    public class factura_cheques
    {
    }
}
