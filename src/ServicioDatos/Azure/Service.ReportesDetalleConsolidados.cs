/*
 * Builds expense, collection and cheque report data for a WCF data service from an Entity
 * Framework context. Expense lines come from the TEGRESOSPERIODOSELECT period query.
 * TraerRegistrosGastos maps those rows one to one, TraerRegistrosGastosConsolidados groups that
 * same list by account, by account and supplier, or both, and TraerGastosEnPesos adds currency
 * flags to each line; all three split amounts across the groups from GruposAIncluir using
 * movimientos_por_grupo rows. AddReporteCobranzas stores a collections-report header and returns
 * its new id, while TraerReporteCobranzas sums the values of a consorcio's receipts in a period
 * and returns one row per cash movement, plus the matching tsaldosunidads rows through its out
 * parameter and ReporteCobrazasComprobante. TraerReporteCheques filters the cheques of one
 * consorcio by optional criteria.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NLog;
using System.Web;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using ModeloDatos;
using ModeloDatos.Tipos;
using ServicioDatos.Azure.Code;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        #region Reportes en detalle o consolidados
        /// <summary>
        /// Returns per-account lines first, then per account and supplier lines, then a per-account
        /// total for accounts also in ctasAgruparAmbas. Detail lines whose account is not in
        /// ctasAgruparPorCuenta reach none of these lists, whatever the other lists hold. Example:
        /// account 5, only in ctasAgruparPorCuenta, gives one line. Account 7, in both
        /// ctasAgruparPorCuenta and ctasAgruparPorProveedor, gives one line per supplier, plus one
        /// more line for 7 if it is also in ctasAgruparAmbas.
        /// </summary>
        public List<LineaGastos> TraerRegistrosGastosConsolidados(DateTime periodoDesde, DateTime periodoHasta, List<int> ctasMostrarCuenta,
            List<int> ctasAgruparPorCuenta, List<int> ctasAgruparPorProveedor, List<int> ctasAgruparAmbas, List<int> ctasMostrarNroCbte)
        {
            // The consolidated report starts from the full detail list with no excluded accounts
            // and the current consorcio (null id). The consorcio id of the select below is taken from
            // this list.
            List<LineaGastos> gastosDetalle = this.TraerRegistrosGastos(periodoDesde, periodoHasta, ctasMostrarCuenta, new List<int> { }, null);

            // Accounts grouped by account alone must be absent from ctasAgruparPorProveedor. The
            // next filter takes exactly the complementary rows, so no detail line is counted in
            // both lists.
            List<LineaGastos> regGastosPorCuenta = gastosDetalle.Where(gasto => ctasAgruparPorCuenta.Contains(gasto.IdCuenta) && !ctasAgruparPorProveedor.Contains(gasto.IdCuenta)).ToList();
            // These rows feed the per-supplier lines, whose Descripcion is the account, a comma,
            // the supplier and a period. They also feed the per-account totals for
            // ctasAgruparAmbas, whose Descripcion is the account followed by a period.
            List<LineaGastos> regGastosPorCuentaYProveedor = gastosDetalle.Where(gasto => ctasAgruparPorCuenta.Contains(gasto.IdCuenta) && ctasAgruparPorProveedor.Contains(gasto.IdCuenta)).ToList();
            
            // Each consolidated line gets one PagoGrupo for every group returned here, in this
            // order, even when its amount is 0.
            List<liquida_grupos> grupos = this.GruposAIncluir();
            // The whole table is read into memory once, and every group amount below filters this
            // list instead of querying again.
            List<movimientos_por_grupo> movsPorGrupo = this.context.movimientos_por_grupo.ToList();

            // Grouping is by IdCuenta only, so lines of different suppliers and receipts within
            // one account collapse into a single line.
            IEnumerable<IGrouping<int, LineaGastos>> gastosPorCuentaAgrupados = from grupoGastos in regGastosPorCuenta
                                                                        group grupoGastos by grupoGastos.IdCuenta;

            // KeyValuePair is a struct that compares by its two ints, so rows with the same
            // account and supplier fall into one group.
            IEnumerable<IGrouping<KeyValuePair<int, int>, LineaGastos>> gastosPorCuentaProveedorAgrupados = from grupoGastos in regGastosPorCuentaYProveedor
                                                                                        group grupoGastos by new KeyValuePair<int, int>(grupoGastos.IdCuenta, grupoGastos.IdProveedor);
            
            // Every descriptive field is copied from the first row of the group, so Numero,
            // Proveedor, Unidad and the like reflect that row only, while TotalLinea sums all
            // rows. A group amount sums importe over each movimientos_por_grupo row whose movement
            // appears anywhere in the group and whose group id matches. A group with no such rows
            // sums an empty sequence and gets 0. Formatear receives the first row's Numero only
            // when the account is in ctasMostrarNroCbte, and an empty string otherwise.
            List<LineaGastos> gastosAIncluir = gastosPorCuentaAgrupados.Select(grupoGastos => new LineaGastos()
            {
                IdMovimiento = grupoGastos.FirstOrDefault().IdMovimiento,
                IdCbteDetalle = grupoGastos.FirstOrDefault().IdCbteDetalle,
                Concepto = grupoGastos.FirstOrDefault().Concepto,
                Cuenta = grupoGastos.FirstOrDefault().Cuenta,
                Descripcion = Formatear(grupoGastos.FirstOrDefault().Cuenta, grupoGastos.FirstOrDefault().Proveedor, ctasMostrarNroCbte.Contains(grupoGastos.FirstOrDefault().IdCuenta) ? grupoGastos.FirstOrDefault().Numero : String.Empty, null, null),
                IdCuenta = grupoGastos.FirstOrDefault().IdCuenta,
                IdRubro = grupoGastos.FirstOrDefault().IdRubro,
                Numero = grupoGastos.FirstOrDefault().Numero,
                Origen = grupoGastos.FirstOrDefault().Origen,
                Periodo = grupoGastos.FirstOrDefault().Periodo,
                Proveedor = grupoGastos.FirstOrDefault().Proveedor,
                Rubro = grupoGastos.FirstOrDefault().Rubro,
                Unidad = grupoGastos.FirstOrDefault().Unidad,
                IdProveedor = grupoGastos.FirstOrDefault().IdProveedor,
                GastosPorGrupo = new GastosPorGrupo(
                                            grupos.Select(grupo => new { grupo, monto = movsPorGrupo.Where(g => grupoGastos.Select(i => i.IdMovimiento).Contains(g.idMovimiento) && g.idGrupo == grupo.id) })
                                                  .Select(a => new PagoGrupo { IdGrupo = a.grupo.id, Monto = a.monto != null ? a.monto.Sum(m => m.importe) : 0, Nombre = a.grupo.DS_LIQUIDA_GRUPO })
                                         ),
                TotalLinea = grupoGastos.Sum(d => d.TotalLinea)
            }).ToList();

            // Per-supplier lines are appended after the per-account lines, so the result order is:
            // by account, then by account and supplier, then the gastosVarios lines.
            gastosAIncluir.AddRange(gastosPorCuentaProveedorAgrupados.Select(grupoGastos => new LineaGastos()
            {
                IdMovimiento = grupoGastos.FirstOrDefault().IdMovimiento,
                IdCbteDetalle = grupoGastos.FirstOrDefault().IdCbteDetalle,
                Concepto = grupoGastos.FirstOrDefault().Concepto,
                Cuenta = grupoGastos.FirstOrDefault().Cuenta,
                Descripcion = grupoGastos.FirstOrDefault().Cuenta + ", " + grupoGastos.FirstOrDefault().Proveedor + '.', 
                IdCuenta = grupoGastos.FirstOrDefault().IdCuenta,
                IdRubro = grupoGastos.FirstOrDefault().IdRubro,
                Numero = grupoGastos.FirstOrDefault().Numero,
                Origen = grupoGastos.FirstOrDefault().Origen,
                Periodo = grupoGastos.FirstOrDefault().Periodo,
                Proveedor = grupoGastos.FirstOrDefault().Proveedor,
                Rubro = grupoGastos.FirstOrDefault().Rubro,
                Unidad = grupoGastos.FirstOrDefault().Unidad,
                IdProveedor = grupoGastos.FirstOrDefault().IdProveedor,
                GastosPorGrupo = new GastosPorGrupo(
                                            grupos.Select(grupo => new { grupo, monto = movsPorGrupo.Where(g => grupoGastos.Select(i => i.IdMovimiento).Contains(g.idMovimiento) && g.idGrupo == grupo.id) })
                                                  .Select(a => new PagoGrupo { IdGrupo = a.grupo.id, Monto = a.monto != null ? a.monto.Sum(m => m.importe) : 0, Nombre = a.grupo.DS_LIQUIDA_GRUPO })
                                         ),
                TotalLinea = grupoGastos.Sum(d => d.TotalLinea)
            }));

            
            // gastosDetalle.FirstOrDefault() is null when the period has no expenses; the current
            // consorcio, which the detail list was read for, is used then.
            IList<TSelectEgresosPeriodo> selectReporteConsorcios = this.context.TEGRESOSPERIODOSELECT(periodoDesde, periodoHasta, gastosDetalle.FirstOrDefault()?.IdConsorcio ?? this.ConsorcioActual, null);
            // Only account-and-supplier rows whose account is also in ctasAgruparAmbas reach this
            // grouping. They are grouped again by account alone, so one account can appear both
            // per supplier (above) and once in total here.
            List<LineaGastos> gastosVarios = (from grupoGastos in regGastosPorCuentaYProveedor.Where(gasto => ctasAgruparAmbas.Contains(gasto.IdCuenta))
                                              group grupoGastos by grupoGastos.IdCuenta)
                                                     .Select(grupoGastos => new LineaGastos()
                                                     {
                                                         IdMovimiento = grupoGastos.FirstOrDefault().IdMovimiento,
                                                         IdCbteDetalle = grupoGastos.FirstOrDefault().IdCbteDetalle,
                                                         Concepto = grupoGastos.FirstOrDefault().Concepto,
                                                         Cuenta = grupoGastos.FirstOrDefault().Cuenta,
                                                         Descripcion = grupoGastos.FirstOrDefault().Cuenta + '.',
                                                         IdCuenta = grupoGastos.FirstOrDefault().IdCuenta,
                                                         IdRubro = grupoGastos.FirstOrDefault().IdRubro,
                                                         Numero = grupoGastos.FirstOrDefault().Numero,
                                                         Origen = grupoGastos.FirstOrDefault().Origen,
                                                         Periodo = grupoGastos.FirstOrDefault().Periodo,
                                                         Proveedor = grupoGastos.FirstOrDefault().Proveedor,
                                                         Rubro = grupoGastos.FirstOrDefault().Rubro,
                                                         Unidad = grupoGastos.FirstOrDefault().Unidad,
                                                         IdProveedor = grupoGastos.FirstOrDefault().IdProveedor,
                                                         GastosPorGrupo = new GastosPorGrupo(
                                                             grupos.Select(grupo => new { grupo, monto = movsPorGrupo.Where(g => grupoGastos.Select(i => i.IdMovimiento).Contains(g.idMovimiento) && g.idGrupo == grupo.id) })
                                                                   .Select(a => new PagoGrupo { IdGrupo = a.grupo.id,
                                                                                                
                                                                                                Monto = a.monto != null ? a.monto
                                                                                                                         .Where(m => selectReporteConsorcios.FirstOrDefault(s => s.idMovimiento == m.idMovimiento &&
                                                                                                                                                                           s.nroLinea == m.nroLinea).idSubrubro == grupoGastos.FirstOrDefault().IdCuenta)
                                                                                                                         .Sum(m => m.importe) : 0,
                                                                                                
                                                                                                Nombre = a.grupo.DS_LIQUIDA_GRUPO }
                                                                       )
                                                         ),
                                                         TotalLinea = grupoGastos.Sum(d => d.TotalLinea)
                                                     }).ToList();

            // Unlike the two lists above, each gastosVarios group amount keeps only
            // movimientos_por_grupo rows whose idMovimiento and nroLinea map, in
            // selectReporteConsorcios, to an idSubrubro equal to the line's account. Other
            // accounts' lines of the same movement therefore do not add to it.
            gastosAIncluir.AddRange(gastosVarios);

            // The list is empty when no detail line falls in ctasAgruparPorCuenta.
            return gastosAIncluir;
        }

        /// <summary>
        /// Reads the period's expense rows for one consorcio and passes each through
        /// NuevaLineaGastosYTotales with cuentasBalanceo and cuentasAExcluir, keeping the query's
        /// order and count. TraerRegistrosGastosConsolidados builds its detail list with this
        /// method.
        /// </summary>
        public List<LineaGastos> TraerRegistrosGastos(DateTime periodoDesde, DateTime periodoHasta, List<int> cuentasBalanceo,
                                                                           List<int> cuentasAExcluir,
                                                                           Nullable<long> pIdConsorcio)
        {
            // A null pIdConsorcio means the current consorcio. A value of -1 marks that no
            // consorcio has been set, and the method throws before querying.
            long idConsorcio = pIdConsorcio ?? this.ConsorcioActual;
            if (idConsorcio == -1) throw new System.Exception("ERROR Service.TraerRegistrosGastos(): idConsorcio no seteado.");

            // ToList runs the mapping once, so callers get a materialised list they can filter
            // repeatedly.
            return this.context.TEGRESOSPERIODOSELECT(periodoDesde, periodoHasta, idConsorcio, null)
                               .Select(gasto => this.NuevaLineaGastosYTotales(gasto, cuentasBalanceo, cuentasAExcluir))
                               .ToList();
        }

        /// <summary>
        /// Inserts one reporte_cobranzas header and returns the id it receives on save. Equal start
        /// and end dates pass the check; only a start after the end throws.
        /// </summary>
        public long AddReporteCobranzas(DateTime periodoDesde, DateTime periodoFin, int idConsorcio, TiposDocumentoCobranza? tipoDoc, int idUsuario, int especial, string unidad)
        {
            if (periodoDesde > periodoFin) throw new Exception("ERROR Service.AddReporteCobranzas(): El periodo_desde es mayor a periodo_hasta. (" + periodoDesde + "-" + periodoFin + ")");

            string loggerMsg = "";
            long idReporte;
            // tipo_doc stores the enum's integer value, or -1 when no document type is given.
            // fecha is the server's local time at insert.
            reporte_cobranzas NuevoReporte = new reporte_cobranzas
            {
                periodo_desde = periodoDesde,
                periodo_hasta = periodoFin,
                fecha = DateTime.Now,
                consorcio_id = idConsorcio,
                eliminado = false,
                tipo_doc = tipoDoc != null ? (int) tipoDoc.Value : -1,
                usuario_id = idUsuario,
                especial_id = especial,
                unidad_nombre = unidad
            };

            try
            {
                // After SaveChanges writes the header, Entity Framework fills the store-generated
                // id into NuevoReporte, and the next line reads it from there.
                this.context.reporte_cobranzas.Add(NuevoReporte);
                this.context.SaveChanges();
                idReporte = NuevoReporte.id;
            }
            catch (ArgumentNullException)
            {
                // ArgumentNullException derives from ArgumentException, so this clause must stay
                // ahead of the next one; the compiler rejects the reverse order.
                loggerMsg = "El objeto es nulo o incorrecto.";
                // Each handler logs a fixed message with no exception object and throws a
                // FaultException holding a new, empty exception of the same kind, so the client
                // sees only that message.
                this._log.LogException(LogLevel.Error, "Error en AddReporteCobranzas (ServicioDatos). " + loggerMsg, null);
                throw new FaultException<ArgumentNullException>(new ArgumentNullException(), loggerMsg);
            }
            catch (ArgumentException)
            {
                loggerMsg = "Uno o más argumentos son inválidos";
                this._log.LogException(LogLevel.Error, "Error en AddReporteCobranzas (ServicioDatos). " + loggerMsg, null);
                throw new FaultException<ArgumentException>(new ArgumentException(), loggerMsg);
            }
            catch (OverflowException)
            {
                loggerMsg = "Uno de los valores quedaría grande o pequeño.";
                this._log.LogException(LogLevel.Error, "Error en AddReporteCobranzas (ServicioDatos). " + loggerMsg, null);
                throw new FaultException<OverflowException>(new OverflowException(), loggerMsg);
            }
            catch (FormatException)
            {
                loggerMsg = "Los valores del objeto tienen un formato incorrecto";
                this._log.LogException(LogLevel.Error, "Error en AddReporteCobranzas (ServicioDatos). " + loggerMsg, null);
                throw new FaultException<FormatException>(new FormatException(), loggerMsg);
            }
            catch (Exception Exc)
            {
                loggerMsg = "El objeto es inválido.";
                this._log.LogException(LogLevel.Error, "Error en AddReporteCobranzas (ServicioDatos). " + loggerMsg, null);
                // The catch-all comes last so the specific handlers above take precedence. Any
                // other failure reaches the client as FaultException<Exception>.
                throw new FaultException<Exception>(new Exception(), loggerMsg);
            }

            // Reached only when SaveChanges succeeded, because every handler throws.
            return idReporte;
        }

        /// <summary>
        /// Returns one TReporteCobranza per cash movement of the receipts selected for the
        /// consorcio and period. A soloUnRecibo of -1 means every receipt paid in the period; any
        /// other value limits the search to that receipt id. saldos starts empty and is replaced at
        /// the end.
        /// </summary>
        public List<TReporteCobranza> TraerReporteCobranzas(DateTime periodoDesde, DateTime periodoHasta, int idConsorcio, int soloUnRecibo, out List<tsaldosunidad> saldos)
        {
            saldos = new List<tsaldosunidad>();

            if (periodoDesde > periodoHasta) throw new Exception("ERROR Service.TraerReporteCobranzas(): El periodo_desde es mayor a periodo_hasta. (" + periodoDesde + "-" + periodoHasta + ")");

            // soloUnRegistro is true in single-receipt mode, which also skips the TGrupos query
            // below.
            bool soloUnRegistro = (soloUnRecibo != -1);
            // Find can return null; the consorcio?. access below then gives an empty
            // NombreConsorcio.
            consorcios consorcio = this.context.consorcios.Find(idConsorcio);
            List<TReporteCobranza> cbtesResult;
            IQueryable<int> idsRecibos;

            // This is still a deferred query. It is run again in the cbtesResult query through idsRecibos,
            // not through idsRecibosToList.
            idsRecibos = (from r in this.context.caja_movimientos
                          where
                              r.ID_CONSORCIO == idConsorcio &&
                              r.eliminado == false &&
                              r.fecha_pago >= periodoDesde && r.fecha_pago <= periodoHasta &&
                              (r.ID_RECIBO == soloUnRecibo || !soloUnRegistro)
                          select r.ID_RECIBO);
            // Counting the query here sends a separate database round trip; the same query then
            // runs again when it is materialized into idsRecibosToList.
            if (idsRecibos == null || idsRecibos.Count() == 0)
            {
                // Si no hay recibos, puede ser que hayan anulado el unico recibo del reporte por lo que ahora no hay nada.
                // Buscamos el ultimo recibo anulado, de ser asi retornamos al reporte de ese recibo anulado.
                int ultimoRecibo = (from r in this.context.caja_movimientos
                                    where
                                        r.ID_CONSORCIO == idConsorcio &&
                                        r.eliminado == true &&
                                        r.fecha_pago >= periodoDesde && r.fecha_pago <= periodoHasta &&
                                        (r.ID_RECIBO == soloUnRecibo || !soloUnRegistro)
                                    orderby r.ID_RECIBO descending
                                    select r.ID_RECIBO).FirstOrDefault();
                // Falls back to the rows of the highest deleted receipt id found in the period.
                // When none exists, FirstOrDefault yields 0 and this query looks for receipt id 0
                // among deleted rows.
                idsRecibos = (from r in this.context.caja_movimientos
                              where
                                  r.ID_CONSORCIO == idConsorcio &&
                                  r.eliminado == true &&
                                  r.ID_RECIBO == ultimoRecibo
                              select r.ID_RECIBO);
            }

            // The list form feeds the value queries, the empty-result log and the final saldos
            // query. The cbtesResult query below still uses the IQueryable idsRecibos.
            List<int> idsRecibosToList = idsRecibos.ToList();

            // Sums caja_movim_valores importe per group key, taking only rows whose ID_CAJAMOVIM
            // is in the list and that have no saldo_a_pagar_mensual row. idRecibo is soloUnRecibo,
            // so in all-receipts mode every row carries -1, and idPeriodo is always 0.
            List<TSaldoUnidad> TSaldos = (from m in this.context.caja_movim_valores
                                          where
                                             idsRecibosToList.Contains(m.ID_CAJAMOVIM) &&
                                             !this.context.saldo_a_pagar_mensual.Any(sp => sp.recibo_id == m.ID_CAJAMOVIM)
                                          group m by new
                                          {
                                              // Two value rows of one movement with different
                                              // accounts give two TSaldoUnidad rows, one per
                                              // account.
                                              m.ID_CAJAMOVIM,
                                              m.caja_movimientos.tipo,
                                              m.caja_movimientos.TIPO_DOCUMENTO,
                                              m.caja_movimientos.unidades.ID_UNIDAD,
                                              m.cuentas.NUMERO_CUENTA,
                                              m.cuentas.ID_CUENTA,
                                          } into grupo
                                          select new TSaldoUnidad
                                          {
                                              idMovimiento = grupo.Key.ID_CAJAMOVIM,
                                              idRecibo = soloUnRecibo,

                                              idSubrubro = grupo.Key.ID_CUENTA,
                                              numeroCuenta = grupo.Key.NUMERO_CUENTA,

                                              idPeriodo = 0,

                                              concepto = grupo.Key.tipo,
                                              tipoDoc = grupo.Key.TIPO_DOCUMENTO,
                                              idUnidad = grupo.Key.ID_UNIDAD,

                                              importe = grupo.Sum(x => x.IMPORTE),
                                          }).ToList();

            // Movements that have saldo_a_pagar_mensual rows are added only when all receipts are
            // listed; in single-receipt mode they stay out of TSaldos.
            if (!soloUnRegistro)
            {
                // Esta query devuelve un pago si son de los grupos de saldo cancelados por separado o conjuntos
                var idsRecibosSap = (from m in this.context.caja_movim_valores
                                     where
                                        idsRecibosToList.Contains(m.ID_CAJAMOVIM) &&
                                        this.context.saldo_a_pagar_mensual.Any(sp => sp.recibo_id == m.ID_CAJAMOVIM)
                                     group m by new
                                     {
                                         m.ID_CAJAMOVIM,
                                     } into grupo
                                     select grupo.Key.ID_CAJAMOVIM).ToList();


                // Keeps those saldo_a_pagar_mensual movements, except the ones referenced by
                // tgasto_proveedor_relations, and builds the same kind of rows as TSaldos.
                List<TSaldoUnidad> TGrupos = (from m in this.context.caja_movim_valores
                                              where
                                                 idsRecibosToList.Contains(m.ID_CAJAMOVIM) &&
                                                 idsRecibosSap.Contains(m.ID_CAJAMOVIM) &&
                                                 !this.context.tgasto_proveedor_relations.Select(a => a.idcaja_movimientos).Contains(m.ID_CAJAMOVIM)
                                              group m by new
                                              {
                                                  m.ID_CAJAMOVIM,
                                                  m.caja_movimientos.tipo,
                                                  m.caja_movimientos.TIPO_DOCUMENTO,
                                                  m.caja_movimientos.unidades.ID_UNIDAD,
                                                  m.cuentas.NUMERO_CUENTA,
                                                  m.cuentas.ID_CUENTA,
                                              } into grupo
                                              select new TSaldoUnidad
                                              {
                                                  idMovimiento = grupo.Key.ID_CAJAMOVIM,
                                                  idRecibo = soloUnRecibo,

                                                  idSubrubro = grupo.Key.ID_CUENTA,
                                                  numeroCuenta = grupo.Key.NUMERO_CUENTA,

                                                  idPeriodo = 0,

                                                  concepto = grupo.Key.tipo,
                                                  tipoDoc = grupo.Key.TIPO_DOCUMENTO,
                                                  idUnidad = grupo.Key.ID_UNIDAD,

                                                  importe = grupo.Sum(x => x.IMPORTE),
                                              }).ToList();

                // TSaldos now decides which movements the report shows, because the cbtesResult
                // query keeps only movement ids found here.
                TSaldos.AddRange(TGrupos);
            }

            // Marks each tsaldosunidads row that has no fila for removal from the context.
            this.context.tsaldosunidads.RemoveRange(this.context.tsaldosunidads.Where(a => a.fila == null));

            // The first stage picks receipt keys (receipt, period, type, date, unit) that have at
            // least one movement in TSaldos. The group elements are never read; only the key
            // passes on into final_query.
            cbtesResult = (from caja_movimientos_filtrados in this.context.caja_movimientos
                           where idsRecibos.Contains(caja_movimientos_filtrados.ID_RECIBO) && TSaldos.Select(s => s.idMovimiento).Contains(caja_movimientos_filtrados.ID_CAJAMOVIM)

                           group new { caja_movimientos_filtrados, grupo = TSaldos.Where(s => s.idMovimiento == caja_movimientos_filtrados.ID_CAJAMOVIM), recibo = caja_movimientos_filtrados.recibos, unidadInfo = caja_movimientos_filtrados.unidades, boca = caja_movimientos_filtrados.boca_cobranza, bocaInfo = caja_movimientos_filtrados.boca_cobranza.bocas_cobranza} by new
                           {
                               caja_movimientos_filtrados.ID_RECIBO,
                               caja_movimientos_filtrados.ID_PERIODO,
                               caja_movimientos_filtrados.tipo,
                               caja_movimientos_filtrados.FECHA,
                               caja_movimientos_filtrados.ID_UNIDAD
                           } into primero
                           select new
                           {
                               // From each selected receipt id, the joins bring back every
                               // movement of that receipt with all its value rows, its recibo and
                               // its unit. boca is a left join through DefaultIfEmpty, so a
                               // movement with no boca_cobranza still appears, with boca null.
                               // Rows are ordered by receipt date, receipt id and payment date,
                               // newest first.
                               Id = primero.Key.ID_RECIBO,
                               Tipo = primero.Key.tipo,
                               Fecha = primero.Key.FECHA,
                               Unidad = primero.Key.ID_UNIDAD
                           } into final_query

                           join caja_movimiento_filtrado in this.context.caja_movimientos on final_query.Id equals caja_movimiento_filtrado.ID_RECIBO
                           join calculo_suma in this.context.caja_movim_valores on caja_movimiento_filtrado.ID_CAJAMOVIM equals calculo_suma.ID_CAJAMOVIM
                           join recibo in this.context.recibos on caja_movimiento_filtrado.ID_RECIBO equals recibo.ID_RECIBO
                           join unidadInfo in this.context.unidades on caja_movimiento_filtrado.ID_UNIDAD equals unidadInfo.ID_UNIDAD
                           join boca in this.context.boca_cobranza on caja_movimiento_filtrado.ID_BOCACOB equals boca.ID_BOCA into gj
                           from e in gj.DefaultIfEmpty()

                           where TSaldos.Select(s => s.idMovimiento).Contains(caja_movimiento_filtrado.ID_CAJAMOVIM)

                           orderby final_query.Fecha descending, final_query.Id descending, caja_movimiento_filtrado.fecha_pago descending

                           select new
                           {
                               // GroupBy on the movement entity is followed by AsEnumerable, so
                               // Take(1) and the sum run in memory. Each movement yields one row
                               // built from its first joined row, with Total summing importe over
                               // all its joined value rows, so values of 100 and 50 give 150.
                               // NombreUnidad joins the unit number, a dash, the floor, the letter
                               // and the name, with nulls as empty: unit 12, floor 3, letter A and
                               // no name give "12-3 A ".
                               primero = caja_movimiento_filtrado,
                               grupo = calculo_suma,
                               recibo,
                               unidadInfo,
                               boca = e,
                               bocaInfo = e.bocas_cobranza
                           }).GroupBy(x => x.primero).AsEnumerable().SelectMany(b => b.Take(1), (b, a) => new TReporteCobranza
                           {
                               Id = a.primero.idMovimiento,
                               IdRecibo = a.primero.idRecibo,
                               Tipo = a.primero.tipo,
                               Fecha = a.primero.fecha,
                               Descripcion = a.primero.descripcion,
                               PeriodoCaja = a.primero.idPeriodo,
                               Total = b.Select(g => g.grupo).Sum(x => x.importe),
                               FechaAlta = a.recibo.fecha,
                               Anulado = a.primero.anulado ?? false,
                               IdCaja = a.primero.idCaja,
                               IdUsuario = a.primero.idUsuario,
                               TipoDoc = a.primero.tipoDoc,
                               IdDoc = a.primero.idDoc,
                               NombreConsorcio = consorcio?.DS_CONSORCIO_NOMBRE ?? "",
                               IdConsorcio = a.primero.idConsorcio ?? -1,
                               NombreUsuario = "",
                               NombreUnidad = a.unidadInfo.NO_UNIDAD + "-" + (a.unidadInfo.DS_PISO ?? "") + " " + (a.unidadInfo.DS_LETRA ?? "") + " " + (a.unidadInfo.DS_LIQUIDACION_NOMBRE ?? ""),
                               IdUnidad = a.primero.idUnidad
                           }).ToList();

            // An empty result is logged at Info with the receipt id list attached, and the method
            // still returns normally.
            if (cbtesResult.Count == 0)
            {
                Hashtable h = new Hashtable();

                h["idsRecibos"] = idsRecibosToList.ToList();
                this._log.LogException(LogLevel.Info, "No hay cbtes para este recibo", null, h);
            }
            // Stores the first row of the result, or null when there is none.
            this.ReporteCobrazasComprobante = cbtesResult.Count > 0 ? cbtesResult[0] : null;

            // A null fila.idcaja_movimientos becomes -1, so such rows match only when -1 is in the
            // list.
            saldos = this.context.tsaldosunidads.Where(tsaldo => idsRecibosToList.Contains(tsaldo.fila.idcaja_movimientos ?? -1)).ToList();
            return cbtesResult;
        }

        /// <summary>
        /// Returns the factura_cheques rows of consorcio that pass every given criterion; the
        /// consorcio filter always applies. Bounds are inclusive: alta from altaDesde, venc up to
        /// venceDesde, cuit between entreDesde and entreHasta, and numero between numeroDesde and
        /// numeroHasta.
        /// </summary>
        public List<ModeloDatos.factura_cheques> TraerReporteCheques(DateTime? altaDesde, DateTime? venceDesde, string cdUsuario, string titular, string cdBanco, decimal? entreDesde,
                                                                     decimal? entreHasta, int? numeroDesde, int? numeroHasta, string nroChequera, int estado, int consorcio)
        {
            // The consorcio's administration decides below which personas a titular search may
            // match.
            consorcios consorcioSeleccionado = this.context.consorcios.FirstOrDefault(c => c.ID_CONSORCIO == consorcio);
            int adminSeleccionado = consorcioSeleccionado.ID_ADMINISTRACION;
            List<personas> titulares = new List<personas>();

            #region Técnica de mierda

            // The titular search is a case-insensitive substring match on DS_NOMBRE. With
            // administracion_especifico 1, any persona linked to a user of the same administration
            // qualifies; otherwise only the persona of the consorcio's first enabled
            // usuario_titular does. When a titular is given and nobody matches, the final query
            // returns no cheques.
            if (!string.IsNullOrEmpty(titular))
            {
                // Si es administracion específico muestro todos los cheques de todos sus consorcios.
                if (context.administracions.FirstOrDefault(a => a.ID_ADMINISTRACION == adminSeleccionado).administracion_especifico == 1)
                    titulares = (from p in context.personas
                                 join u in context.usuarios on p.ID_USUARIO equals u.ID
                                 where p.DS_NOMBRE.ToLower().Contains(titular.ToLower()) && u.ID_ADMINISTRACION == adminSeleccionado
                                 select p).ToList();
                //chequeo que el que carga sea el mismo
                else
                    titulares = (from p in context.personas
                                 where p.DS_NOMBRE.ToLower().Contains(titular.ToLower()) && p.ID_USUARIO == consorcioSeleccionado.usuario_titular.FirstOrDefault(ut => ut.habilitado == 1).id_usuario
                                 select p).ToList();
            }



            #endregion Técnica de mierda

            // Only the ids of the titulares found are used, and only when a titular was given.
            // Any null filter is ignored, and estado 0 means all states.
            var idsTitulares = titulares.Select(p => p.ID_PERSONA).ToList();
            // sinTitular depends on the argument, not on the match count, so an empty match list
            // still filters every row out.
            var sinTitular = string.IsNullOrEmpty(titular);
            // In C#, a comparison with a null bound is false, so each paired "== null" test keeps
            // the row when that bound is not given.
            return (from f in this.context.factura_cheques
                    where (f.alta >= altaDesde || altaDesde == null) && (f.venc <= venceDesde || venceDesde == null) && (f.cuenta.Equals(cdUsuario) || cdUsuario == null) &&
                          (idsTitulares.Contains(f.persona_id) || sinTitular) && (f.condic_iva.Equals(cdBanco) || cdBanco == null) && (f.cuit >= entreDesde || entreDesde == null) &&
                          (f.cuit <= entreHasta || entreHasta == null) && (f.numero >= numeroDesde || numeroDesde == null) && (f.numero <= numeroHasta || numeroHasta == null) &&
                          (f.id_chequera == nroChequera || nroChequera == null) && (f.estado == estado || estado == 0) && f.id_consorcio == consorcio
                    select f).ToList();
        }

        /// <summary>
        /// Loads the same period lines as TraerRegistrosGastos, then sets EnPesos and
        /// GastosPorGrupo on each line in place. The line is matched to movimientos_por_grupo rows
        /// by movement id and by nroLinea equal to Cuenta_Detalle.
        /// </summary>
        public List<LineaGastos> TraerGastosEnPesos(DateTime periodoDesde, DateTime periodoHasta, List<int> cuentasBalanceo,
                                                                       List<int> cuentasAExcluir,
                                                                       Nullable<long> pIdConsorcio)
        {
            // Uses the same consorcio fallback and -1 check as TraerRegistrosGastos.
            long idConsorcio = pIdConsorcio ?? this.ConsorcioActual;
            if (idConsorcio == -1) throw new System.Exception("ERROR Service.TraerGastosEnPesos(): idConsorcio no seteado.");

            List<LineaGastos> gastosDetalle = this.context.TEGRESOSPERIODOSELECT(periodoDesde, periodoHasta, idConsorcio, null)
                               .Select(gasto => this.NuevaLineaGastosYTotales(gasto, cuentasBalanceo, cuentasAExcluir))
                               .ToList();

            // The whole table is held in memory, and each lookup below scans it.
            List<movimientos_por_grupo> movsPorGrupo = this.context.movimientos_por_grupo.ToList();
            List<liquida_grupos> grupos = this.GruposAIncluir();

            foreach(var gasto in gastosDetalle)
            {
                // Takes the first row for this movement and line, whatever its group.
                movimientos_por_grupo movGrupo = movsPorGrupo.FirstOrDefault(g => g.idMovimiento == gasto.IdMovimiento && g.nroLinea == gasto.Cuenta_Detalle);
                // Example: total 1000 and cotizacion 10 give 100.00, so with a TotalLinea of 100
                // the flag is true. A null cotizacion divides by 1, and when no row matches the
                // flag is false.
                bool esUsdOPesos = movGrupo != null && Math.Round(movGrupo.total.Value/ (movGrupo.cotizacion ?? 1), 2) <= gasto.TotalLinea;
                // A UnidadMedida of "P" sets EnPesos whatever the group row says.
                gasto.EnPesos = gasto.UnidadMedida == "P" || esUsdOPesos;
                // Each group amount comes from the row for this movement, line and group. When
                // TSelectEgresosPeriodos marks the line esDolares 1, the amount is total divided
                // by cotizacion; otherwise it is total. Because ?? binds looser than /, a null
                // total or cotizacion falls back to TotalLinea, and a group with no row gets 0.
                // Example: total 5000, cotizacion 50 and esDolares 1 give 100.
                gasto.GastosPorGrupo = new GastosPorGrupo(grupos.Select(grupo => new { grupo, monto = movsPorGrupo.FirstOrDefault(g => g.idMovimiento == gasto.IdMovimiento && g.nroLinea == gasto.Cuenta_Detalle && g.idGrupo == grupo.id) })
                    .Select(a => new PagoGrupo {
                        IdGrupo = a.grupo.id,
                        Monto = a.monto != null ? this.context.TSelectEgresosPeriodos.FirstOrDefault(tse => tse.idMovimiento == a.monto.idMovimiento && tse.nroLinea == a.monto.nroLinea).esDolares == 1 ? 
                                                      a.monto.total / a.monto.cotizacion ?? gasto.TotalLinea : a.monto.total ?? gasto.TotalLinea : 0,
                        Nombre = a.grupo.DS_LIQUIDA_GRUPO })
                );
            }

            // Returns the loaded list, changed in place, with the period query's count and order.
            return gastosDetalle;
        }
        #endregion
        
        
    }
}
