namespace ModeloDatos
{
    public class liquida_rubros
    {
    }
}
