namespace ModeloDatos.Tipos
{
    public class TInfoProveedorUnidadTooltipIncidente
    {
    }
}
