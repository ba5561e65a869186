namespace ModeloDatos
{
    public class TReporteCuentasContables
    {
    }
}
