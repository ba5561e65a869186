/*
 * Numbering starts at 1, so the default value 0 matches no member.
 */
namespace ModeloDatos.Tipos.Enum
{
    /// <summary>
    /// Valores de archivos.tipo_relacion
    /// </summary>
    public enum AdjuntosRelacionTipo
    {
        Incidente = 1,
        LiquidacionDetalle = 2,
        Consorcio = 3,
        Unidad = 4,
        Proveedor = 5
    }
}
