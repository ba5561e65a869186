namespace ModeloDatos.Tipos
{
    public class TLiquidacionFinanciera
    {
    }
}
