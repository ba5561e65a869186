namespace ModeloDatos
{
    public class consorcios_textos
    {
    }
}
