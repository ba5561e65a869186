namespace ModeloDatos
{
    public class TReporteCobranza
    {
    }
}
