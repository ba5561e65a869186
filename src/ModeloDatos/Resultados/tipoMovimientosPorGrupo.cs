namespace ModeloDatos
{
    public enum tipoMovimientosPorGrupo
    {
    }
}
