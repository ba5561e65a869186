namespace ModeloDatos
{
    public class MovimientoReporte
    {
    }
}
