using System;

namespace ModeloDatos.Tipos
{
    // One expense line (movimientos_detalle of an egreso) of a period's financial liquidation,
    // with its amount for each group of the building.
    public class TLineaLiquidacionExpensas
    {
        public int IdMovimiento { get; set; }
        public int NroLinea { get; set; }
        public DateTime Fecha { get; set; }
        public int IdCuenta { get; set; }
        public string Cuenta { get; set; }
        public int IdProveedor { get; set; }
        public string Proveedor { get; set; }
        public string Descripcion { get; set; }
        public decimal Total { get; set; }
        public GastosPorGrupo GastosPorGrupo { get; set; }
    }
}
