namespace ModeloDatos
{
    public class TOrdenPago
    {
    }
}
