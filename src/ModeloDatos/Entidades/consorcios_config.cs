namespace ModeloDatos
{
    public class consorcios_config
    {
    }
}
