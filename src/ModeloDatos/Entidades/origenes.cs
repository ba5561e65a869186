namespace ModeloDatos
{
    public class origenes
    {
    }
}
