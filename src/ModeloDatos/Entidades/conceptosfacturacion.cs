namespace ModeloDatos
{
    public class conceptosfacturacion
    {
    }
}
