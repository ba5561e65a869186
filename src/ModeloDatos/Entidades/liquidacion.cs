namespace ModeloDatos
{
    public class liquidacion
    {
    }
}
