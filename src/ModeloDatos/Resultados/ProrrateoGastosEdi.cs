namespace ModeloDatos
{
    public class ProrrateoGastosEdi
    {
    }
}
