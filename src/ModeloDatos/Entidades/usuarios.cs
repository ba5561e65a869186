namespace ModeloDatos
{
    public class usuarios
    {
    }
}
