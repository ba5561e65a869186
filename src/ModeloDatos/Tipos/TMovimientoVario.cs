namespace ModeloDatos.Tipos
{
    public class TMovimientoVario
    {
    }
}
