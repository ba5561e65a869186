namespace ModeloDatos
{
    public class usuarios_caja
    {
    }
}
