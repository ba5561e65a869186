namespace ModeloDatos.Tipos
{
    public class TMovimientoEntreCuentas
    {
    }
}
