namespace Tipos.Tipos
{
    public class CopiarLiquidacionDTO
    {
    }
}
