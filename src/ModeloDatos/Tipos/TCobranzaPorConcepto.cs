namespace ModeloDatos.Tipos
{
    public class TCobranzaPorConcepto
    {
    }
}
