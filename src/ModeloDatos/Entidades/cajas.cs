namespace ModeloDatos
{
    public class cajas
    {
    }
}
