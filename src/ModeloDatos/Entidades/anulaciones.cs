namespace ModeloDatos
{
    public class anulaciones
    {
    }
}
