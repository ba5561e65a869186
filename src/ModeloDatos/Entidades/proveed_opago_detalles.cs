namespace ModeloDatos
{
    public class proveed_opago_detalles
    {
    }
}
