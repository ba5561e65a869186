namespace ModeloDatos
{
    public class localidades
    {
    }
}
