namespace ModeloDatos.Tipos
{
    public class TLineaLiquidacionExpensas
    {
    }
}
