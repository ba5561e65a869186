namespace ModeloDatos
{
    public class proveed_cbtes_detalle
    {
    }
}
