namespace ModeloDatos.Tipos
{
    public class TLiquidacion
    {
    }
}
