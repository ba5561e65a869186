namespace ModeloDatos
{
    public class sindicatos
    {
    }
}
