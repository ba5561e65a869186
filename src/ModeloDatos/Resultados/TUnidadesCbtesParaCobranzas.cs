namespace ModeloDatos
{
    public class TUnidadesCbtesParaCobranzas
    {
    }
}
