namespace ModeloDatos.Enums
{
    /// <summary>
    /// Tipo que recibe la función movimientos_varios
    /// </summary>
    public enum Reportes
    {
        PanelControlGastos = 1
    }
}
