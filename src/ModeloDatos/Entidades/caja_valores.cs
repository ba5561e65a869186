namespace ModeloDatos
{
    public class caja_valores
    {
    }
}
