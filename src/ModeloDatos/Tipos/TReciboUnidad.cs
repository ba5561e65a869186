namespace ModeloDatos.Tipos
{
    public class TReciboUnidad
    {
    }
}
