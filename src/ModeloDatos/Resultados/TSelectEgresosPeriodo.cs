namespace ModeloDatos
{
    public class TSelectEgresosPeriodo
    {
    }
}
