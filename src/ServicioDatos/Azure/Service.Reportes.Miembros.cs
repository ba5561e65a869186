using System;
using System.Collections.Generic;
using NLog;
using ModeloDatos;
using ModeloDatos.Tipos;

namespace ServicioDatos.Azure
{
    public partial class Service
    {
        /// <summary>
        /// Contexto sobre el que trabajan los reportes en detalle o consolidados (TraerRegistrosGastos, TraerGastosEnPesos, TraerReporteCobranzas, TraerReporteCheques).
        /// </summary>
        public ModeloDatosContext context;

        private readonly Logger _log = Logger;

        /// <summary>
        /// Consorcio de los reportes cuando no se pasa uno; -1 es "no seteado".
        /// </summary>
        public long ConsorcioActual { get; set; } = -1;

        /// <summary>
        /// Primer comprobante del último TraerReporteCobranzas (null si no hubo ninguno).
        /// </summary>
        public TReporteCobranza ReporteCobrazasComprobante { get; set; }

        /// <summary>
        /// Grupos de liquidación no anulados del consorcio actual, en su orden.
        /// </summary>
        private List<liquida_grupos> GruposAIncluir()
        {
            return GruposLiquidacionFinanciera(this.context, (int)this.ConsorcioActual);
        }

        /// <summary>
        /// Línea de gastos de una fila de TEGRESOSPERIODOSELECT; Cuenta_Detalle es su número de
        /// línea y UnidadMedida "P" cuando el importe es en pesos. TotalLinea es el importe de la
        /// fila, salvo 0 si la cuenta está entre las excluidas o, habiendo cuentas de balanceo,
        /// no es una de ellas.
        /// </summary>
        private LineaGastos NuevaLineaGastosYTotales(TSelectEgresosPeriodo gasto, List<int> cuentasBalanceo, List<int> cuentasAExcluir)
        {
            int idCuenta = gasto.idSubrubro.GetValueOrDefault(-1);
            bool suma = !cuentasAExcluir.Contains(idCuenta) && (cuentasBalanceo.Count == 0 || cuentasBalanceo.Contains(idCuenta));

            return new LineaGastos
            {
                IdImporte = gasto.idImporte.GetValueOrDefault(),
                IdMovimiento = gasto.idMovimiento.GetValueOrDefault(-1),
                IdCbteDetalle = gasto.idCbteDetalle.GetValueOrDefault(-1),
                IdConsorcio = gasto.idConsorcio.GetValueOrDefault(),
                Cuenta_Detalle = gasto.nroLinea.GetValueOrDefault(),
                Concepto = gasto.conceptoFacturacion,
                Cuenta = gasto.subrubro,
                Descripcion = String.IsNullOrEmpty(gasto.descripcion) ? gasto.subrubro : gasto.descripcion,
                IdCuenta = idCuenta,
                IdRubro = gasto.idRubro.GetValueOrDefault(-1),
                Numero = gasto.nroCbteProveedor,
                Origen = gasto.origen,
                Periodo = !String.IsNullOrEmpty(gasto.periodoCbte) ? gasto.periodoCbte : "",
                Proveedor = gasto.nombreProveedor,
                Rubro = gasto.rubro,
                Unidad = gasto.nombreUnidad,
                IdProveedor = gasto.idProveedor.GetValueOrDefault(-1),
                Fecha = gasto.fecha.GetValueOrDefault(),
                Importe = gasto.importe.GetValueOrDefault(),
                UnidadMedida = gasto.esDolares == 1 ? "D" : "P",
                TotalLinea = suma ? gasto.importe.GetValueOrDefault() : 0
            };
        }
    }
}
