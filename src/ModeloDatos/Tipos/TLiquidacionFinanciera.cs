using System.Collections.Generic;

namespace ModeloDatos.Tipos
{
    // Financial (cash) liquidation of a building's period: what went out and came in, split by group.
    public class TLiquidacionFinanciera
    {
        public periodos Periodo { get; set; }
        public consorcios Consorcio { get; set; }
        public consorcios_config Config { get; set; }
        public List<liquida_grupos> Grupos { get; set; }
        public List<TLineaLiquidacionExpensas> Egresos { get; set; }
        // One row per income line: idMovimiento, nroLinea, fecha, descripcion, concepto, unidad, total and grupo_<id>.
        public List<IDictionary<string, object>> Ingresos { get; set; }
        public List<saldos_grupos> Saldos { get; set; }
        public decimal TotalEgresos { get; set; }
        public decimal TotalIngresos { get; set; }
    }
}
