namespace ModeloDatos
{
    public class archivos_cobranzas
    {
    }
}
