namespace ModeloDatos
{
    public class administraciones
    {
    }
}
