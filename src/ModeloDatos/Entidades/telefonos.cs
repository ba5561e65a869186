namespace ModeloDatos
{
    public class telefonos
    {
    }
}
