namespace ModeloDatos
{
    public class formulas
    {
    }
}
