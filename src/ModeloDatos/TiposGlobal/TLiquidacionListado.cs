namespace Tipos
{
    public class TLiquidacionListado
    {
    }
}
