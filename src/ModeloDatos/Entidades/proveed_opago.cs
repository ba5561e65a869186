namespace ModeloDatos
{
    public class proveed_opago
    {
    }
}
