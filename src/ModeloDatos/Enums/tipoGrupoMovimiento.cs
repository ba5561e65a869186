namespace ModeloDatos.Enums
{
    /// <summary>
    /// Valores de movimientos_por_grupo.tipo
    /// </summary>
    public enum tipoGrupoMovimiento
    {
        Periodo = 0
    }
}
