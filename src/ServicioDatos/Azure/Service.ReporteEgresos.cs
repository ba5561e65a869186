/*
 * Turns the period's expense rows into expense lines, each carrying its amount for every
 * settlement group, then filters and orders them for the report. Lines whose account is in the
 * by-account list are dropped; lines whose account is in the by-provider list are placed ahead of
 * the rest. Grouping then makes lines with the same key contiguous, and a final sort by account
 * name gives the returned order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;

// ReSharper disable PossibleMultipleEnumeration

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        #region Reporte de egresos

        /// <summary>
        /// Extrae información acerca de los egresos en el periodo indicado.
        /// </summary>
        /// <param name="selectReporteConsorcios">Egresos del periodo a procesar.</param>
        /// <param name="ctasMostrarNroCbte">Cuentas en las que se desea mostrar información adicional.</param>
        /// <param name="ctasAgruparPorCuenta">Cuentas en las que se desea agrupar por Cuenta.</param>
        /// <param name="ctasAgruparPorProveedor">Cuentas en las que se desea agrupar por Proveedor.</param>
        /// <param name="movsPorGrupo">Importes de cada línea de movimiento por grupo.</param>
        private List<ModeloDatos.Tipos.LineaGastos> ObtenerEgresosPeriodo(IList<ModeloDatos.TSelectEgresosPeriodo> selectReporteConsorcios, List<int> ctasMostrarNroCbte, List<int> ctasAgruparAmbas, List<int> ctasAgruparPorCuenta, List<int> ctasAgruparPorProveedor, List<ModeloDatos.liquida_grupos> grupos, List<ModeloDatos.movimientos_por_grupo> movsPorGrupo)
        {
            // The projection is deferred, so each Where below re-runs it. Missing ids become -1.
            // The voucher number appears in the description only for accounts in
            // ctasMostrarNroCbte.
            var list = selectReporteConsorcios.Select(gasto => new ModeloDatos.Tipos.LineaGastos
                {
                    IdMovimiento = gasto.idMovimiento.GetValueOrDefault(-1),
                    IdCbteDetalle = gasto.idCbteDetalle.GetValueOrDefault(-1),
                    Concepto = gasto.conceptoFacturacion,
                    Cuenta = gasto.subrubro,
                    Descripcion = Formatear(gasto.subrubro, gasto.nombreProveedor, ctasMostrarNroCbte.Contains(gasto.idSubrubro.GetValueOrDefault(-1))? gasto.nroCbteProveedor : "", gasto.nombreUnidad, gasto.descripcion),
                    IdCuenta = gasto.idSubrubro.GetValueOrDefault(-1),
                    IdRubro = gasto.idRubro.GetValueOrDefault(-1),
                    Numero = gasto.nroCbteProveedor,
                    Origen = gasto.origen,
                    Periodo = !String.IsNullOrEmpty(gasto.periodoCbte) ? gasto.periodoCbte : "",
                    Proveedor = gasto.nombreProveedor,
                    Rubro = gasto.rubro,
                    Unidad = gasto.nombreUnidad,
                    IdProveedor = gasto.idProveedor.GetValueOrDefault(-1),
                    GastosPorGrupo = new ModeloDatos.Tipos.GastosPorGrupo(
                        from grupo in grupos
                        let g = movsPorGrupo.FirstOrDefault(g => g.idMovimiento == gasto.idMovimiento && g.nroLinea == gasto.nroLinea && g.idGrupo == grupo.id)
                        select new ModeloDatos.Tipos.PagoGrupo
                            {
                                // Every group yields an entry: the first movsPorGrupo row matching
                                // movement, line number and group gives the amount, otherwise 0.
                                IdGrupo = grupo.id,
                                Monto = g!=null?g.importe:0,
                                Nombre = grupo.DS_LIQUIDA_GRUPO
                            }),
                    TotalLinea = gasto.importe.GetValueOrDefault()
                });
            // Accounts in ctasAgruparPorCuenta are excluded here and in the next filter, so their
            // lines never reach the result.
            var sinSubtotales = list.Where(gasto => !ctasAgruparPorCuenta.Contains(gasto.IdCuenta)&& !ctasAgruparPorProveedor.Contains(gasto.IdCuenta));
            var conSubtotalesPorProveedor = list.Where(gasto => !ctasAgruparPorCuenta.Contains(gasto.IdCuenta) && ctasAgruparPorProveedor.Contains(gasto.IdCuenta));
            // Provider-grouped lines come first, so their groups appear first after GroupBy.
            var lineas = conSubtotalesPorProveedor.Concat(sinSubtotales);

            // For example, with account 5 in ctasAgruparAmbas, lines of providers 7 and 9 form
            // keys (5,7) and (5,9). Account 6 outside it always keys as (6,-1). SelectMany
            // flattens the groups back, so only the order changes.
            var resultado = lineas.GroupBy(gasto => ctasAgruparAmbas.Contains(gasto.IdCuenta)?
                new Tuple<int, int>(gasto.IdCuenta, gasto.IdProveedor): 
                new Tuple<int, int>(gasto.IdCuenta, -1)
                ).SelectMany(l => l.ToList());
            // OrderBy is stable, so lines with equal account names keep their grouped order.
            return resultado.OrderBy(gasto => gasto.Cuenta).ToList();
        }

        #endregion
    }
}
