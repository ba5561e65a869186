namespace ModeloDatos
{
    public class enlaces_periodo
    {
    }
}
