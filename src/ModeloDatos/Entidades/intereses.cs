namespace ModeloDatos
{
    public class intereses
    {
    }
}
