/*
 * Two-valued enum; ingreso is 0, so it is the default value.
 */
namespace ModeloDatos
{
    public enum tipoMovimientosPorGrupo
    {
        ingreso = 0,
        egreso = 1
    }
}
