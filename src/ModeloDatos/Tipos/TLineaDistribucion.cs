namespace ModeloDatos.Tipos
{
    public class TLineaDistribucion
    {
    }
}
