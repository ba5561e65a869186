namespace ModeloDatos.Tipos
{
    public class TConceptoParaLiquidacion
    {
    }
}
