namespace ModeloDatos
{
    public class unidades
    {
    }
}
