namespace ModeloDatos.Tipos
{
    public class TUnidadesCbtesAgrupadosDistribucion
    {
    }
}
