namespace ModeloDatos
{
    public class empleados
    {
    }
}
