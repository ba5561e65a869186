namespace ModeloDatos
{
    public class TRelacionListado
    {
    }
}
