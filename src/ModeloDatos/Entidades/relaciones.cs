namespace ModeloDatos
{
    public class relaciones
    {
    }
}
