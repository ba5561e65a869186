namespace ModeloDatos.Tipos
{
    public class TComprobacionPago
    {
    }
}
