namespace ModeloDatos.Tipos
{
    public class TLiquidacionDetalle
    {
    }
}
