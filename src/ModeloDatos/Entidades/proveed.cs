namespace ModeloDatos
{
    public class proveed
    {
    }
}
