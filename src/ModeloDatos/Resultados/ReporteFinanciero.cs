namespace ModeloDatos
{
    public class ReporteFinanciero
    {
    }
}
