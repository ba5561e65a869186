namespace ModeloDatos.Util
{
    public class ColorConverter
    {
    }
}
