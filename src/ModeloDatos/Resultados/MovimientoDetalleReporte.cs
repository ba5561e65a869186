namespace ModeloDatos
{
    public class MovimientoDetalleReporte
    {
    }
}
