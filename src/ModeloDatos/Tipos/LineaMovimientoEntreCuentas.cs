namespace ModeloDatos.Tipos
{
    public class LineaMovimientoEntreCuentas
    {
    }
}
