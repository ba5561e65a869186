namespace ModeloDatos.Tipos
{
    public class TUnidadesCbtesRecibosIntereses
    {
    }
}
