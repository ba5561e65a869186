namespace ModeloDatos
{
    public class reporte_cobranzas
    {
    }
}
