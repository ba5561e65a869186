/*
 * Builds and saves the financial settlement of a consorcio for one period, in which each cash line
 * of the period is split among the consorcio's active groups. MovimientosLiquidacionFinanciera is
 * the shared core: for every income or expense line it picks a split from the rows saved in
 * movimientos_por_grupo, then from the split of the paid supplier invoice, then from the group of
 * the concept charged or the principal group. The load methods turn these splits into expense
 * lines, income rows with grupo_<id> columns, per-group balances or a single group's running
 * ledger. GuardarLiquidacionExpensas reads those same row shapes back, replaces the stored splits
 * and recalculates each group's entradas and salidas inside one transaction. SaldoInicioGrupo
 * links one period to the next through saldos_grupos.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ModeloDatos;
using ModeloDatos.Tipos;

namespace ServicioDatos.Azure
{
    public partial class Service
    {
        #region Liquidación financiera
        /// <summary>
        /// Liquidación financiera del período de un consorcio: los egresos y los ingresos de caja imputados al consorcio en el período,
        /// cada línea con su importe por grupo (lo guardado en movimientos_por_grupo; si no hay, el reparto del comprobante pagado,
        /// el grupo del concepto cobrado o el grupo principal), y el saldo de cada grupo.
        /// Con impresion también trae los datos del consorcio para el encabezado.
        /// </summary>
        public async Task<TLiquidacionFinanciera> CargarLiquidacionFinanciera(string schema, int idConsorcio, string idPeriodo, bool impresion = false)
        {
            return await Task.Run(() =>
            {
                var liquidacion = new TLiquidacionFinanciera();
                using (var contexto = Modelo.ObtenerContexto(schema))
                {
                    // Groups are loaded first because both calls below build their per-group
                    // amounts from this list and in this order.
                    var grupos = GruposLiquidacionFinanciera(contexto, idConsorcio);
                    var egresos = MovimientosLiquidacionFinanciera(contexto, idConsorcio, idPeriodo, (short)tipoMovimientosPorGrupo.egreso, grupos);
                    var ingresos = MovimientosLiquidacionFinanciera(contexto, idConsorcio, idPeriodo, (short)tipoMovimientosPorGrupo.ingreso, grupos);

                    liquidacion.Periodo = contexto.periodos.FirstOrDefault(p => p.idConsorcio == idConsorcio && p.periodo == idPeriodo);
                    liquidacion.Consorcio = impresion ? contexto.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == idConsorcio) : null;
                    liquidacion.Grupos = grupos;
                    liquidacion.Egresos = LineasEgresoLiquidacionFinanciera(contexto, idConsorcio, egresos);
                    liquidacion.Ingresos = FilasIngresoLiquidacionFinanciera(contexto, idConsorcio, ingresos, grupos);
                    // The totals add each line's full importe, not its group amounts, so they can
                    // differ from the group sums when a line's amount lands on no active group.
                    liquidacion.TotalEgresos = egresos.Sum(e => e.Item1.importe);
                    liquidacion.TotalIngresos = ingresos.Sum(i => i.Item1.importe);

                    var saldosGuardados = contexto.saldos_grupos.Where(s => s.idConsorcio == idConsorcio).ToList();
                    // These balances are built in memory for display and are not saved; entradas
                    // and salidas come from the splits just computed, not from the stored
                    // saldos_grupos row.
                    liquidacion.Saldos = grupos.Select(g => new saldos_grupos
                    {
                        idConsorcio = idConsorcio,
                        idGrupo = g.id,
                        idPeriodo = idPeriodo,
                        saldoInicio = SaldoInicioGrupo(saldosGuardados, g.id, idPeriodo),
                        entradas = ingresos.Sum(i => i.Item3.Where(p => p.IdGrupo == g.id).Sum(p => p.Monto)),
                        salidas = egresos.Sum(e => e.Item3.Where(p => p.IdGrupo == g.id).Sum(p => p.Monto))
                    }).ToList();
                }
                // Runs after the using block, so the context is already disposed and the call
                // works only from the schema.
                liquidacion.Config = CargarConfiguracionConsorcio(schema, idConsorcio);
                return liquidacion;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Guarda el reparto por grupo de los egresos y de los ingresos (filas con idMovimiento, nroLinea y grupo_&lt;id&gt;) de la liquidación
        /// financiera del período en movimientos_por_grupo, las entradas y salidas de cada grupo en saldos_grupos y la configuración
        /// de impresión del consorcio. Todo en una transacción; devuelve false si algo falla.
        /// </summary>
        public bool GuardarLiquidacionExpensas(string schema, int idConsorcio, string idPeriodo, IList<TLineaLiquidacionExpensas> egresos, IList<IDictionary<string, object>> ingresos, consorcios_config config)
        {
            // Convert.ToInt32 and Convert.ToDecimal below use the current culture for string
            // values, so with the invariant culture a value such as "12.50" is read with a dot as
            // the decimal separator.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                using (var contexto = Modelo.ObtenerContexto(schema))
                {
                    // The connection is opened before the transaction begins so that the queries
                    // and every SaveChanges below run on it.
                    contexto.Database.Connection.Open();
                    using (var transaccion = contexto.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                    {
                        var grupos = GruposLiquidacionFinanciera(contexto, idConsorcio);
                        var idsGrupo = grupos.Select(g => g.id).ToList();

                        // Egresos: se reemplaza el reparto guardado de cada línea enviada.
                        var repartoEgresos = new List<movimientos_por_grupo>();
                        // A null list counts as empty. A line whose amounts all fall outside the
                        // active groups adds no rows, so its stored split is left as it was.
                        foreach (var egreso in egresos ?? new List<TLineaLiquidacionExpensas>())
                        {
                            // Only ids of non-annulled groups of this consorcio are kept; amounts
                            // for any other group id are dropped.
                            foreach (var pago in (egreso.GastosPorGrupo ?? new GastosPorGrupo()).Where(p => idsGrupo.Contains(p.IdGrupo)))
                            {
                                repartoEgresos.Add(new movimientos_por_grupo
                                {
                                    idConsorcio = idConsorcio,
                                    idPeriodo = idPeriodo,
                                    idMovimiento = egreso.IdMovimiento,
                                    nroLinea = egreso.NroLinea,
                                    idGrupo = pago.IdGrupo,
                                    tipo = (short)tipoMovimientosPorGrupo.egreso,
                                    importe = pago.Monto,
                                    total = egreso.Total
                                });
                            }
                        }
                        ReemplazarRepartoLiquidacionFinanciera(contexto, idConsorcio, idPeriodo, (short)tipoMovimientosPorGrupo.egreso, repartoEgresos);

                        // Ingresos: cada fila trae el importe de cada grupo en "grupo_<id>".
                        var repartoIngresos = new List<movimientos_por_grupo>();
                        foreach (var fila in ingresos ?? new List<IDictionary<string, object>>())
                        {
                            // A row missing idMovimiento or nroLinea throws, which lands in the
                            // catch and returns false before anything is committed.
                            var idMovimiento = Convert.ToInt32(fila["idMovimiento"]);
                            var nroLinea = Convert.ToInt32(fila["nroLinea"]);
                            decimal? total = fila.ContainsKey("total") && fila["total"] != null ? Convert.ToDecimal(fila["total"]) : (decimal?)null;
                            foreach (var columna in fila.Where(c => c.Key.StartsWith("grupo_") && c.Value != null))
                            {
                                int idGrupo;
                                // The key "grupo_7" yields group 7. A suffix that is not a number,
                                // or an id outside the active groups, is skipped.
                                if (!Int32.TryParse(columna.Key.Substring("grupo_".Length), out idGrupo) || !idsGrupo.Contains(idGrupo))
                                    continue;
                                repartoIngresos.Add(new movimientos_por_grupo
                                {
                                    idConsorcio = idConsorcio,
                                    idPeriodo = idPeriodo,
                                    idMovimiento = idMovimiento,
                                    nroLinea = nroLinea,
                                    idGrupo = idGrupo,
                                    tipo = (short)tipoMovimientosPorGrupo.ingreso,
                                    importe = Convert.ToDecimal(columna.Value),
                                    total = total
                                });
                            }
                        }
                        ReemplazarRepartoLiquidacionFinanciera(contexto, idConsorcio, idPeriodo, (short)tipoMovimientosPorGrupo.ingreso, repartoIngresos);
                        // The new splits must reach the database here, because the next two
                        // queries read movimientos_por_grupo from the database and would otherwise
                        // still see the old rows.
                        contexto.SaveChanges();

                        // Entradas y salidas de cada grupo en el período, según el reparto que quedó.
                        var egresosPeriodo = MovimientosLiquidacionFinanciera(contexto, idConsorcio, idPeriodo, (short)tipoMovimientosPorGrupo.egreso, grupos);
                        var ingresosPeriodo = MovimientosLiquidacionFinanciera(contexto, idConsorcio, idPeriodo, (short)tipoMovimientosPorGrupo.ingreso, grupos);
                        var saldosGuardados = contexto.saldos_grupos.Where(s => s.idConsorcio == idConsorcio).ToList();
                        foreach (var grupo in grupos)
                        {
                            // An existing row keeps its saldoInicio and only gets new entradas and
                            // salidas. A new row takes its opening balance from SaldoInicioGrupo,
                            // which is computed before the row is added.
                            var saldo = saldosGuardados.FirstOrDefault(s => s.idGrupo == grupo.id && s.idPeriodo == idPeriodo);
                            if (saldo == null)
                            {
                                saldo = new saldos_grupos
                                {
                                    idConsorcio = idConsorcio,
                                    idGrupo = grupo.id,
                                    idPeriodo = idPeriodo,
                                    saldoInicio = SaldoInicioGrupo(saldosGuardados, grupo.id, idPeriodo)
                                };
                                contexto.saldos_grupos.Add(saldo);
                            }
                            saldo.entradas = ingresosPeriodo.Sum(i => i.Item3.Where(p => p.IdGrupo == grupo.id).Sum(p => p.Monto));
                            saldo.salidas = egresosPeriodo.Sum(e => e.Item3.Where(p => p.IdGrupo == grupo.id).Sum(p => p.Monto));
                        }

                        if (config != null)
                        {
                            // id_consorcio is forced to this consorcio, so an existing row is
                            // found and overwritten by SetValues, or a new row is added.
                            config.id_consorcio = idConsorcio;
                            var cConfig = contexto.consorcios_config.FirstOrDefault(c => c.id_consorcio == idConsorcio);
                            if (cConfig == null)
                                contexto.consorcios_config.Add(config);
                            else
                                contexto.Entry(cConfig).CurrentValues.SetValues(config);
                        }

                        contexto.SaveChanges();
                        // The transaction is committed only after everything has been saved. Until
                        // then, the rows removed and saved inside
                        // ReemplazarRepartoLiquidacionFinanciera are still part of this
                        // transaction.
                        transaccion.Commit();
                    }
                }
                return true;
            }
            catch
            {
                // Any exception ends here. Because the transaction is disposed without Commit, it
                // is rolled back, and the caller gets false with no detail about the cause.
                return false;
            }
        }

        /// <summary>
        /// Movimientos de un solo grupo en la liquidación financiera del período: una fila "Saldo anterior" y luego cada ingreso
        /// y egreso con importe para el grupo, por fecha, con el saldo acumulado.
        /// Cada fila: tipo, idMovimiento, nroLinea, fecha, descripcion, ingreso, egreso, saldo.
        /// </summary>
        public async Task<ICollection<IDictionary<string, object>>> CargarGrupoSeparadoLiquidacionFinanciera(string schema, int idConsorcio, string idPeriodo, int idGrupo)
        {
            return await Task.Run(() =>
            {
                using (var contexto = Modelo.ObtenerContexto(schema))
                {
                    var grupos = GruposLiquidacionFinanciera(contexto, idConsorcio);
                    var filas = new List<IDictionary<string, object>>();
                    // An id that is annulled or belongs to another consorcio returns an empty
                    // list, without even the opening row.
                    if (!grupos.Any(g => g.id == idGrupo))
                        return filas;

                    // The opening balance is worked out from this group's saldos_grupos rows only,
                    // using the same rule as the full settlement.
                    var saldo = SaldoInicioGrupo(contexto.saldos_grupos.Where(s => s.idConsorcio == idConsorcio && s.idGrupo == idGrupo).ToList(), idGrupo, idPeriodo);
                    filas.Add(new Dictionary<string, object>
                    {
                        { "tipo", "Saldo anterior" }, { "idMovimiento", -1 }, { "nroLinea", -1 }, { "fecha", null },
                        { "descripcion", "Saldo anterior" }, { "ingreso", 0m }, { "egreso", 0m }, { "saldo", saldo }
                    });

                    // Incomes and expenses are merged, each line is reduced to this group's
                    // amount, lines where the group gets 0 are dropped, and the rest are sorted by
                    // date, then movement, then line.
                    var lineas = MovimientosLiquidacionFinanciera(contexto, idConsorcio, idPeriodo, (short)tipoMovimientosPorGrupo.ingreso, grupos).Select(l => new { Ingreso = true, Linea = l })
                        .Concat(MovimientosLiquidacionFinanciera(contexto, idConsorcio, idPeriodo, (short)tipoMovimientosPorGrupo.egreso, grupos).Select(l => new { Ingreso = false, Linea = l }))
                        .Select(l => new { l.Ingreso, l.Linea, Monto = l.Linea.Item3.Where(p => p.IdGrupo == idGrupo).Sum(p => p.Monto) })
                        .Where(l => l.Monto != 0)
                        .OrderBy(l => l.Linea.Item2.fecha).ThenBy(l => l.Linea.Item1.idMovimiento).ThenBy(l => l.Linea.Item1.nroLinea);

                    foreach (var l in lineas)
                    {
                        // Running balance example: opening 1000, then an income of 300 gives 1300,
                        // and an expense of 200 gives 1100.
                        saldo += l.Ingreso ? l.Monto : -l.Monto;
                        filas.Add(new Dictionary<string, object>
                        {
                            { "tipo", l.Ingreso ? "Ingreso" : "Egreso" },
                            { "idMovimiento", l.Linea.Item1.idMovimiento },
                            { "nroLinea", l.Linea.Item1.nroLinea },
                            { "fecha", l.Linea.Item2.fecha },
                            { "descripcion", !string.IsNullOrEmpty(l.Linea.Item1.descripcion) ? l.Linea.Item1.descripcion : l.Linea.Item2.descripcion },
                            { "ingreso", l.Ingreso ? l.Monto : 0m },
                            { "egreso", l.Ingreso ? 0m : l.Monto },
                            { "saldo", saldo }
                        });
                    }
                    return filas;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Grupos no anulados del consorcio, en su orden.
        /// </summary>
        private static List<liquida_grupos> GruposLiquidacionFinanciera(ModeloDatosContext contexto, int idConsorcio)
        {
            // Groups are ordered by NO_ORDEN and then id. This order sets the column order and is
            // used when no group is marked principal.
            return contexto.liquida_grupos.Where(g => g.CD_CONSORCIO == idConsorcio && !g.LG_ANULADO).OrderBy(g => g.NO_ORDEN).ThenBy(g => g.id).ToList();
        }

        /// <summary>
        /// Líneas de caja (movimientos_detalle no anuladas, sin contramovimientos) de ingreso o egreso imputadas al consorcio en el período,
        /// con su movimiento y su importe por grupo.
        /// </summary>
        private static List<Tuple<movimientos_detalle, movimientos, GastosPorGrupo>> MovimientosLiquidacionFinanciera(ModeloDatosContext contexto, int idConsorcio, string idPeriodo, short tipo, List<liquida_grupos> grupos)
        {
            // The query keeps only non-annulled lines and movements of the requested tipo with
            // tipoDoc >= 0 and a non-zero importe, ordered by date, movement and line so the
            // result comes out in that order.
            var lineas = (from d in contexto.movimientos_detalle
                          join m in contexto.movimientos on d.idMovimiento equals m.id
                          where d.idConsorcio == idConsorcio && d.idPeriodo == idPeriodo && m.tipo == tipo && !m.anulado && d.anulado != true
                              && m.tipoDoc >= 0 && d.importe != 0
                          orderby m.fecha, d.idMovimiento, d.nroLinea
                          select new { d, m }).ToList();

            // Splits already saved for this period and tipo, matched below by movement and line.
            var guardados = contexto.movimientos_por_grupo.Where(g => g.idConsorcio == idConsorcio && g.idPeriodo == idPeriodo && g.tipo == tipo).ToList();

            // Reparto de los comprobantes de proveedor pagados (guardado por comprobante y línea).
            var porComprobante = new List<movimientos_por_grupo>();
            // Only expenses look at invoice splits. Those rows are stored with tipo Comprobantes,
            // with idMovimiento holding the invoice detail id, and they are not filtered by
            // period. Sorting by idGrupo puts the lowest group id first for the rounding step.
            if (tipo == (short)tipoMovimientosPorGrupo.egreso)
            {
                var idsCbte = lineas.Where(l => l.d.idCbteDetalle > 0).Select(l => l.d.idCbteDetalle).Distinct().ToList();
                porComprobante = contexto.movimientos_por_grupo.Where(g => g.idConsorcio == idConsorcio && g.tipo == (short)TipoImputacion.Comprobantes && idsCbte.Contains(g.idMovimiento)).OrderBy(g => g.idGrupo).ToList();
            }
            // For incomes, the consorcio's own concepts and the general ones (idconsorcio -1) are
            // loaded to find each line's group.
            var conceptos = tipo == (short)tipoMovimientosPorGrupo.ingreso
                ? contexto.conceptosfacturacion.Where(c => c.idconsorcio == idConsorcio || c.idconsorcio == -1).ToList()
                : new List<conceptosfacturacion>();
            // The principal group is the first one flagged as principal, otherwise the first in
            // order, and null if the consorcio has no active groups.
            var principal = grupos.FirstOrDefault(g => g.principal == true) ?? grupos.FirstOrDefault();

            var resultado = new List<Tuple<movimientos_detalle, movimientos, GastosPorGrupo>>();
            foreach (var l in lineas)
            {
                var montos = new Dictionary<int, decimal>();
                var propios = guardados.Where(g => g.idMovimiento == l.d.idMovimiento && g.nroLinea == l.d.nroLinea).ToList();
                var delComprobante = porComprobante.Where(g => g.idMovimiento == l.d.idCbteDetalle && g.nroLinea == l.d.noLineaDetalle && g.importe != 0).ToList();
                var totalComprobante = delComprobante.Sum(g => g.importe);
                // Order of precedence: a saved split for the line wins; without one, the paid
                // invoice's split is used; otherwise the whole amount goes to one group. Duplicate
                // saved rows for the same group are added together.
                if (propios.Count > 0)
                {
                    foreach (var p in propios)
                        montos[p.idGrupo] = (montos.ContainsKey(p.idGrupo) ? montos[p.idGrupo] : 0) + p.importe;
                }
                else if (totalComprobante != 0)
                {
                    // El pago se reparte en la proporción del comprobante; el redondeo queda en el primer grupo (el de menor id),
                    // como en entradas_salidas_grupos_periodo.
                    foreach (var g in delComprobante)
                        montos[g.idGrupo] = (montos.ContainsKey(g.idGrupo) ? montos[g.idGrupo] : 0) + Math.Round(l.d.importe * g.importe / totalComprobante, 2, MidpointRounding.AwayFromZero);
                    // Rounding example: invoice split 10/10/10 (total 30) and a payment of 100
                    // gives 33.33 to each group, 99.99 in all, so the 0.01 left over goes to the
                    // lowest group id, which ends at 33.34.
                    montos[delComprobante[0].idGrupo] += l.d.importe - montos.Values.Sum();
                }
                else
                {
                    var concepto = conceptos.FirstOrDefault(c => c.id == l.d.idConcepto);
                    // The concept's group is used only if it is among the active groups; otherwise
                    // the principal group gets the amount. With no groups at all, the line keeps
                    // an empty split.
                    var grupo = (concepto != null ? grupos.FirstOrDefault(g => g.id == concepto.idgrupo) : null) ?? principal;
                    if (grupo != null)
                        montos[grupo.id] = l.d.importe;
                }

                // The split has exactly one entry per active group, in group order, with 0 where
                // nothing was assigned; amounts keyed to any other group id do not reach the
                // result.
                resultado.Add(Tuple.Create(l.d, l.m, new GastosPorGrupo(grupos.Select(g => new PagoGrupo
                {
                    IdGrupo = g.id,
                    Nombre = g.DS_LIQUIDA_GRUPO,
                    Monto = montos.ContainsKey(g.id) ? montos[g.id] : 0
                }))));
            }
            return resultado;
        }

        private static List<TLineaLiquidacionExpensas> LineasEgresoLiquidacionFinanciera(ModeloDatosContext contexto, int idConsorcio, List<Tuple<movimientos_detalle, movimientos, GastosPorGrupo>> egresos)
        {
            // Suppliers are loaded in one query for all expense lines and matched in memory.
            var idsProveedor = egresos.Select(e => e.Item1.idProveedor).Distinct().ToList();
            var proveedores = contexto.proveed.Where(p => idsProveedor.Contains(p.CD_PROVEEDOR)).ToList();
            // Una cuenta propia del consorcio reemplaza a la general (-1) del mismo subrubro.
            var cuentas = contexto.cuentas.Where(c => c.idConsorcio == idConsorcio || c.idConsorcio == -1).OrderByDescending(c => c.idConsorcio).ToList();

            // Total is the line's full importe, which GuardarLiquidacionExpensas saves back as the
            // total of each split row.
            return egresos.Select(e =>
            {
                var proveedor = proveedores.FirstOrDefault(p => p.CD_PROVEEDOR == e.Item1.idProveedor);
                var cuenta = cuentas.FirstOrDefault(c => c.CD_LIQUIDA_SUBRUBRO == e.Item1.idSubrubro);
                return new TLineaLiquidacionExpensas
                {
                    IdMovimiento = e.Item1.idMovimiento,
                    NroLinea = e.Item1.nroLinea,
                    Fecha = e.Item2.fecha,
                    IdCuenta = e.Item1.idSubrubro,
                    Cuenta = cuenta != null ? cuenta.DS_LIQUIDA_SUBRUBRO : "",
                    IdProveedor = e.Item1.idProveedor,
                    Proveedor = proveedor != null ? proveedor.DS_PROVEED_NOMBRE : "",
                    Descripcion = !string.IsNullOrEmpty(e.Item1.descripcion) ? e.Item1.descripcion : e.Item2.descripcion,
                    Total = e.Item1.importe,
                    GastosPorGrupo = e.Item3
                };
            }).ToList();
        }

        private static List<IDictionary<string, object>> FilasIngresoLiquidacionFinanciera(ModeloDatosContext contexto, int idConsorcio, List<Tuple<movimientos_detalle, movimientos, GastosPorGrupo>> ingresos, List<liquida_grupos> grupos)
        {
            var conceptos = contexto.conceptosfacturacion.Where(c => c.idconsorcio == idConsorcio || c.idconsorcio == -1).ToList();
            return ingresos.Select(i =>
            {
                // A line with no matching concept and idConcepto -2 is labelled "Intereses"; any
                // other unmatched concept gives an empty label.
                var concepto = conceptos.FirstOrDefault(c => c.id == i.Item1.idConcepto);
                IDictionary<string, object> fila = new Dictionary<string, object>
                {
                    { "idMovimiento", i.Item1.idMovimiento },
                    { "nroLinea", i.Item1.nroLinea },
                    { "fecha", i.Item2.fecha },
                    { "descripcion", !string.IsNullOrEmpty(i.Item1.descripcion) ? i.Item1.descripcion : i.Item2.descripcion },
                    { "concepto", concepto != null ? concepto.nombre : (i.Item1.idConcepto == -2 ? "Intereses" : "") },
                    { "unidad", i.Item1.idUnidad ?? "" },
                    { "total", i.Item1.importe }
                };
                // One grupo_<id> column is added per active group, the same shape that
                // GuardarLiquidacionExpensas parses when saving incomes.
                foreach (var pago in i.Item3)
                    fila["grupo_" + pago.IdGrupo] = pago.Monto;
                return fila;
            }).ToList();
        }

        /// <summary>
        /// Borra el reparto guardado de las líneas que llegan y agrega el nuevo.
        /// </summary>
        private static void ReemplazarRepartoLiquidacionFinanciera(ModeloDatosContext contexto, int idConsorcio, string idPeriodo, short tipo, List<movimientos_por_grupo> reparto)
        {
            var guardados = contexto.movimientos_por_grupo.Where(g => g.idConsorcio == idConsorcio && g.idPeriodo == idPeriodo && g.tipo == tipo).ToList();
            // Only the saved rows of lines present in the new split are removed; lines not sent
            // keep their stored split.
            contexto.movimientos_por_grupo.RemoveRange(guardados.Where(g => reparto.Any(r => r.idMovimiento == g.idMovimiento && r.nroLinea == g.nroLinea)));
            // Se borra antes de agregar: las filas nuevas pueden tener la misma clave que las borradas.
            contexto.SaveChanges();
            contexto.movimientos_por_grupo.AddRange(reparto);
        }

        /// <summary>
        /// Saldo de un grupo al empezar el período: el guardado para el período o, si no hay, el saldo final del último período anterior guardado.
        /// </summary>
        private static decimal SaldoInicioGrupo(List<saldos_grupos> saldos, int idGrupo, string idPeriodo)
        {
            var delPeriodo = saldos.FirstOrDefault(s => s.idGrupo == idGrupo && s.idPeriodo == idPeriodo);
            if (delPeriodo != null)
                return delPeriodo.saldoInicio;
            // Earlier periods are found by ordinal string comparison, so period ids must sort
            // correctly as text. The latest earlier row's closing balance is used; for example,
            // saldoInicio 500 with entradas 200 and salidas 150 gives 550, and a null entradas or
            // salidas counts as 0. With no saved row at all, the result is 0.
            var anterior = saldos.Where(s => s.idGrupo == idGrupo && string.CompareOrdinal(s.idPeriodo, idPeriodo) < 0).OrderByDescending(s => s.idPeriodo, StringComparer.Ordinal).FirstOrDefault();
            return anterior != null ? anterior.saldoInicio + (anterior.entradas ?? 0) - (anterior.salidas ?? 0) : 0;
        }
        #endregion
    }
}
