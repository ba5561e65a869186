namespace ModeloDatos
{
    public class caja_movim_valores
    {
    }
}
