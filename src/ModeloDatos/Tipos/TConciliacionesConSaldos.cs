namespace ModeloDatos.Tipos
{
    public class TConciliacionesConSaldos
    {
    }
}
