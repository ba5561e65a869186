/*
 * Builds the expense-distribution report for one consortium and period. A stored procedure returns
 * up to nine result sets in a fixed order, and they are turned into lists and into the
 * TDistribucionExpensas result. Two passes over Distribucion.Lineas then compute the per-unit
 * columns. The first fills group and concept columns and moves amounts of concepts that have no
 * group configuration into debitos, recording them in sumasPorLinea; the second reads that
 * dictionary to work out each unit's closing and second-due-date balances. Diagnostic logging for
 * one unit swallows its own errors, and concept headers are finally renamed from the consortium's
 * billing concepts.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Entity;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Text;
using System.Threading.Tasks;
using Npgsql;
using Microsoft.ApplicationInsights.DataContracts;
using System.Web;
using System.ServiceModel.Web;
using ModeloDatos;
using ModeloDatos.Tipos;
using Microsoft.Data.Extensions;
using NLog;
using Tipos;
using Npgsql;
using Microsoft.ApplicationInsights;
using ServicioDatos.Azure.Code;

namespace ServicioDatos.Azure
{
    //------------------[Service]
    public partial class Service : IService
    {
        /// <summary>
        /// Returns the filled report; the context from Modelo.ObtenerContexto stays open for the
        /// whole method because the second pass and the concept renaming still query it after the
        /// reader is closed.
        /// </summary>
        public async System.Threading.Tasks.Task<TDistribucionExpensas> DistribucionExpensas(string schema, string idPeriodo, int idConsorcio)
        {
            var logger = NLog.LogManager.GetCurrentClassLogger();
            using (var db = Modelo.ObtenerContexto(schema))
            {
                // The procedure takes the consortium id as an Int32 and the period id as a string,
                // bound by the names id_consorcio and id_periodo.
                var cmd = Modelo.CreateStoreCommand(db, "reporte_distribucion_refcursor", CommandType.StoredProcedure);
                var param = cmd.CreateParameter();
                param.DbType = System.Data.DbType.Int32;
                param.ParameterName = "id_consorcio";
                param.Value = idConsorcio;
                cmd.Parameters.Add(param);
                param = cmd.CreateParameter();
                param.DbType = System.Data.DbType.String;
                param.ParameterName = "id_periodo";
                param.Value = idPeriodo;
                cmd.Parameters.Add(param);

                // The lists below stay null when their result set is absent, and later steps read
                // Movimientos, listLGU and listCbtes without checking.
                var Distribucion = new TDistribucionExpensas();
                IList<TMovimientoPeriodoUnidad> Movimientos = null;
                IList<liquida_grupo_unidades> listLGU = null;
                IList<TUnidadesCbtesAgrupadosDistribucion> listCbtes = null;
                Dictionary<string,decimal> redondeos = null;
                
                // The connection is opened before the try, so the finally below only runs once the
                // open has succeeded.
                cmd.Connection.Open();
                try
                {
                    // The reader is consumed inside this transaction, and the transaction is
                    // committed only after the reader has been disposed.
                    using( DbTransaction ReadTransaction = cmd.Connection.BeginTransaction(IsolationLevel.ReadUncommitted) )
                    {
                        using (var reader = await Modelo.EjecutarReader(cmd, cmd.Connection, ReadTransaction))
                        {
                            // Result set 1: comprobantes grouped by unit and concept, which supply
                            // the concept amounts, the cash receipts and the LI/PP expense totals
                            // used later.
                            listCbtes = s_TUnidadesCbtesAgrupadosDistribucion.Materialize(reader).ToList();
                            
                            // Each NextResult moves to the next set in the fixed order (groups,
                            // concepts, lines, movements, group configuration, period, config,
                            // roundings); if it returns false, that part stays at its default.
                            if (reader.NextResult())
                                Distribucion.Grupos = reader.Materialize<ComboItem>().ToList();
                            
                            if (reader.NextResult())
                                Distribucion.Conceptos = reader.Materialize<ComboItem>().ToList();
                            
                            if (reader.NextResult())
                            {
                                // Result set 4 is mapped through a compiled expression that calls
                                // TLineaDistribucion's constructor taking an IDataRecord, which
                                // may be public or non-public; if no such constructor exists,
                                // GetConstructor returns null and Expression.New throws.
                                var parameter = System.Linq.Expressions.Expression.Parameter(typeof(IDataRecord), "r");
                                var mapper = System.Linq.Expressions.Expression.Lambda<Func<IDataRecord, TLineaDistribucion>>(
                                    System.Linq.Expressions.Expression.New(typeof(TLineaDistribucion).GetConstructor(
                                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance,
                                        null, new Type[] { typeof(IDataRecord) }, null), parameter), parameter);
                                var m = new Microsoft.Data.Extensions.Materializer<TLineaDistribucion>(mapper);
                                Distribucion.Lineas = m.Materialize(reader).ToList();
                            }
                            
                            if (reader.NextResult())
                                Movimientos = reader.Materialize<TMovimientoPeriodoUnidad>().ToList();
                            
                            if (reader.NextResult())
                                listLGU = reader.Materialize<liquida_grupo_unidades>().ToList();
                            
                            if (reader.NextResult())
                                Distribucion.Periodo = reader.Materialize<periodos>().FirstOrDefault();
                            
                            if (reader.NextResult())
                                Distribucion.Config = reader.Materialize<consorcios_config>().FirstOrDefault();
                            
                            // Config ends up as the value returned by
                            // CargarConfiguracionConsorcio, whatever result set 8 held.
                            Distribucion.Config = CargarConfiguracionConsorcio(schema, idConsorcio);

                            // Resultset 9: redondeos por unidad (1 fila por unidad).
                            if (reader.NextResult())
                            {
                                // Column 0 is the unit id and column 1 its rounding; ToDictionary
                                // throws if a unit appears twice.
                                redondeos = reader.Materialize(r => new KeyValuePair<string, decimal>(r.GetString(0), r.GetDecimal(1))).ToDictionary(k => k.Key, v => v.Value);
                            }
                        }
                        ReadTransaction.Commit();
                    }

                    // Diagnostico solo informativo: cuenta y suma de cbtes_dist de la unidad de diagnostico.
                    try
                    {
                        // Filters result set 1 to one fixed unit and writes the count, the sum and
                        // each row's distribution code, period and total to NLog, Trace, Console
                        // and DiagWrite; any exception is only logged so the report still
                        // proceeds.
                        var unidadDiag = "01-001";
                        var distPorUnidad = listCbtes?.Where(c => c.ID_UNIDAD == unidadDiag).ToList();
                        if (distPorUnidad == null) distPorUnidad = new List<TUnidadesCbtesAgrupadosDistribucion>();
                        var sumaDist = distPorUnidad.Sum(c => c.VL_TOTAL);
                        var registrosDiag = string.Join(", ", distPorUnidad.Select(c => string.Format("coddist={0} periodo={1} total={2}", c.CODSEC5, c.ID_PERIODO, c.VL_TOTAL)));
                        logger.Debug(string.Format("[DistribucionDiag] schema={0} consorcio={1} periodo={2} cbtes_dist[{3}].count={4} sum={5} detalle=[{6}]", schema, idConsorcio, idPeriodo, unidadDiag, distPorUnidad.Count, sumaDist, registrosDiag));
                        System.Diagnostics.Trace.WriteLine(string.Format("[DistribucionDiag] schema={0} consorcio={1} periodo={2} cbtes_dist[{3}].count={4} sum={5} detalle=[{6}]", schema, idConsorcio, idPeriodo, unidadDiag, distPorUnidad.Count, sumaDist, registrosDiag));
                        Console.WriteLine(string.Format("[DistribucionDiag] schema={0} consorcio={1} periodo={2} cbtes_dist[{3}].count={4} sum={5} detalle=[{6}]", schema, idConsorcio, idPeriodo, unidadDiag, distPorUnidad.Count, sumaDist, registrosDiag));
                        DiagWrite(string.Format("[DistribucionDiag] schema={0} consorcio={1} periodo={2} cbtes_dist[{3}].count={4} sum={5} detalle=[{6}]", schema, idConsorcio, idPeriodo, unidadDiag, distPorUnidad.Count, sumaDist, registrosDiag));
                    }
                    catch (Exception exDiag)
                    {
                        logger.Debug(exDiag, "[DistribucionDiag] error armando log de cbtes_dist");
                        System.Diagnostics.Trace.WriteLine(string.Format("[DistribucionDiag] error armando log de cbtes_dist: {0}", exDiag));
                        Console.WriteLine(string.Format("[DistribucionDiag] error armando log de cbtes_dist: {0}", exDiag));
                        DiagWrite(string.Format("[DistribucionDiag] error armando log de cbtes_dist: {0}", exDiag));
                    }
                }
                finally
                {
                    // Closes the connection whether reading succeeded or threw; the context itself
                    // is released by the enclosing using.
                    if (cmd.Connection.State == ConnectionState.Open)
                        cmd.Connection.Close();
                }

                // Holds, per unit, the sum of the amounts of unconfigured concepts moved into
                // debitos. The second pass subtracts it when it builds the closing balance.
                var sumasPorLinea = new Dictionary<string, decimal>(Distribucion.Lineas.Count);
                // First pass: SumaImporte is reset, then each of the unit's movements is added
                // into its group's colGrupo_ column. For example, two movements of group 3 for 100
                // and 50 give colGrupo_3 = 150 and SumaImporte = 150, and a movement whose group
                // is not in Grupos is not counted.
                foreach (var linea in Distribucion.Lineas)
                {
                    linea.SumaImporte = decimal.Zero;
                    foreach (var movUnidad in Movimientos.Where(w => w.idUnidad == linea.idUnidad))
                    {
                        // These id keys are overwritten for each movement, so the line keeps the
                        // ids of the unit's last movement.
                        linea["idMovimiento"] = movUnidad.idMovimiento;
                        linea["idCbteDetalle"] = movUnidad.idCbteDetalle;
                        linea["idRecibo"] = movUnidad.idRecibo;
                        linea["idConcepto"] = movUnidad.idConcepto;
                        linea["idGrupo"] = movUnidad.idGrupo;
                        foreach (var grupoExpensas in Distribucion.Grupos)
                        {
                            if (grupoExpensas.ID == movUnidad.idGrupo)
                            {
                                // A missing column starts from 0, so repeated movements of the
                                // same group accumulate instead of replacing each other.
                                var anterior = System.Convert.ToDecimal(linea.ContainsKey("colGrupo_" + grupoExpensas.ID.ToString()) ? linea["colGrupo_" + grupoExpensas.ID.ToString()] : 0);
                                anterior += movUnidad.sumaImporte;
                                linea["colGrupo_" + grupoExpensas.ID] = anterior;
                                linea.SumaImporte += movUnidad.sumaImporte;
                            }
                        }
                    }
                    // The concepts visited are those with a comprobante for this unit plus every
                    // concept in result set 3, each once, so configured concepts get a percentage
                    // column even when the unit has no comprobante.
                    foreach (var idConcepto in listCbtes.Where(w => w.ID_UNIDAD == linea.idUnidad).Select(s => s.idConcepto).Union(Distribucion.Conceptos.Select(s => s.ID)).Distinct().ToList())
                    {
                        // The unit's own group configuration for the concept gives its percentage.
                        var detalleExpensa = listLGU.FirstOrDefault(f => f.ID_CONCEPTO == idConcepto && f.ID_UNIDAD == linea.idUnidad);
                        // Only the first comprobante for the unit and concept is used.
                        var cbteDistribIdConcepto = listCbtes.FirstOrDefault(w => w.ID_UNIDAD == linea.idUnidad && w.idConcepto == idConcepto);
                        if (cbteDistribIdConcepto != null)
                        {
                            if (detalleExpensa != null)
                            {// Si el concepto tiene configuracion de distribucion por grupo.
                                linea["pctConcepto_" + detalleExpensa.ID_CONCEPTO] = detalleExpensa.PC_GRUPO;
                                // A comprobante from another period fills the percentage column
                                // but leaves the amount column unset.
                                if (cbteDistribIdConcepto.ID_PERIODO == idPeriodo)// Si el concepto pertenece al período en que mira la distribucion.
                                    linea["idConcepto_" + cbteDistribIdConcepto.idConcepto] = cbteDistribIdConcepto.VL_TOTAL;
                            }
                            else
                            {// Sin configuracion de distribucion: porcentaje e importe del concepto en 0 y el importe se suma a debitos.
                                // Unconfigured concept: both columns are set to zero and the
                                // amount goes into debitos. For example, debitos 200 and VL_TOTAL
                                // 30 give debitos 230 and sumasPorLinea[unit] = 30.
                                var SumaImporteLineaMalConfigurada = linea.debitos;
                                linea["pctConcepto_" + cbteDistribIdConcepto.idConcepto] = decimal.Zero;
                                linea["idConcepto_" + cbteDistribIdConcepto.idConcepto] = decimal.Zero;
                                SumaImporteLineaMalConfigurada += cbteDistribIdConcepto.VL_TOTAL;
                                linea.debitos = SumaImporteLineaMalConfigurada;
                                sumasPorLinea[cbteDistribIdConcepto.ID_UNIDAD] = (sumasPorLinea.ContainsKey(cbteDistribIdConcepto.ID_UNIDAD) ? sumasPorLinea[cbteDistribIdConcepto.ID_UNIDAD] : decimal.Zero) + cbteDistribIdConcepto.VL_TOTAL;
                            }
                        }
                        else if (detalleExpensa != null)
                            linea["pctConcepto_" + detalleExpensa.ID_CONCEPTO] = detalleExpensa.PC_GRUPO;
                    }
                }

                // Second-due-date interest percentage from the consortium row; 0 when the row is
                // missing or PC_INTERES_2 is null.
                var interesSegundoVencimiento= db.consorcios.Where(c => c.CD_CONSORCIO == idConsorcio).FirstOrDefault()?.PC_INTERES_2 ?? 0; 
                // Second pass: SaldoAntesExpensas = saldoApertura - SumaImporte, and SaldoAlCierre
                // adds cash receipts, debitos without the unconfigured amounts, creditos and
                // interesesPeriodo. For example, 1000 - 400 = 600, then + 50 receipts + (230 - 30)
                // + 0 creditos + 10 interest = 860.
                foreach (var linea in Distribucion.Lineas)
                {
                    var saldoAntesExpensas = default(decimal);
                    var saldoApertura = linea.saldoApertura;
                    var sumaImporte = linea.SumaImporte;
                    var debitos = linea.debitos;
                    var creditos = linea.creditos;
                    var interesesPeriodo = linea.interesesPeriodo;
                    saldoAntesExpensas += saldoApertura;
                    saldoAntesExpensas -= sumaImporte;
                    linea.SaldoAntesExpensas = saldoAntesExpensas;
                    var saldoCierre = saldoAntesExpensas;
                    var ListCbtesUnidad = listCbtes.Where(x => x.ID_UNIDAD == linea.idUnidad).ToList();
                    // Only comprobantes of type LI or PP count toward SumaExpensas, which is
                    // stored as a column and is not added to the closing balance.
                    var SumaExpensas = ListCbtesUnidad.Where(x => new string[] { "LI", "PP" }.Contains(x.idTipoComprob)).Sum(x => x.VL_TOTAL);
                    linea["SumaExpensas"] = SumaExpensas;
                    saldoCierre += ListCbtesUnidad.Sum(x => x.VL_EFECTIVO_RECIBO);
                    // The amounts of unconfigured concepts were already added into debitos in the
                    // first pass, so their sum recorded for the unit in sumasPorLinea is taken
                    // back out here.
                    saldoCierre += debitos - (sumasPorLinea.ContainsKey(linea.idUnidad) ? sumasPorLinea[linea.idUnidad] : decimal.Zero);
                    saldoCierre += creditos;
                    saldoCierre += interesesPeriodo;
                    linea.SaldoAlCierre = saldoCierre;
                    // Defaults to 0 when result set 9 was missing or the unit has no rounding row.
                    linea["redondeo_solo"] = redondeos != null ? (redondeos.ContainsKey(linea.idUnidad) ? redondeos[linea.idUnidad] : 0) : 0;
                    decimal interesSegundoVencimientoCalculado = default;
                    // Interest applies only when the closing balance is positive and the period
                    // has a second due date later than the first. For example, a composition
                    // totalling 500 at 3 percent gives 15, so SaldoSegundoVencimiento =
                    // saldoCierre + 15.
                    if (saldoCierre > 0 && Distribucion.Periodo.vencimiento2 != null && Distribucion.Periodo.vencimiento2 > Distribucion.Periodo.vencimiento)
                        interesSegundoVencimientoCalculado = ComposicionSaldoPeriodo(schema, linea.idUnidad, idPeriodo, false).Sum(x => x.VL_TOTAL) / 100m * interesSegundoVencimiento;
                    // Without interest, this column equals SaldoAlCierre.
                    linea["SaldoSegundoVencimiento"] = saldoCierre + interesSegundoVencimientoCalculado;
                }

                // Diagnostico solo informativo: valores resultantes de la linea de la unidad de diagnostico.
                try
                {
                    // Logs the resulting columns of the same fixed unit; any failure is only
                    // logged, so it never changes the returned report.
                    var unidadDiag = "01-001";
                    var lineaDiag = Distribucion.Lineas.FirstOrDefault(x => x.idUnidad == unidadDiag);
                    if (lineaDiag != null)
                    {
                    // Missing keys read as zero, so absent concept columns log as 0 instead of
                    // throwing.
                    decimal valorLinea(string key) { return lineaDiag.ContainsKey(key) ? System.Convert.ToDecimal(lineaDiag[key]) : decimal.Zero; }
	                    var idC19 = valorLinea("idConcepto_19");
	                    var idC20 = valorLinea("idConcepto_20");
	                    var pC19 = valorLinea("pctConcepto_19");
	                    var pC20 = valorLinea("pctConcepto_20");
	                    var sumExp = valorLinea("SumaExpensas");
	                    var debitos = lineaDiag.debitos;
	                    var creditos = lineaDiag.creditos;
	                    var saldoAntes = valorLinea("SaldoAntesExpensas");
	                    var saldoApe = lineaDiag.saldoApertura;
	                    var saldoCierre = lineaDiag.SaldoAlCierre;
                        LogManager.GetCurrentClassLogger().Debug(string.Format("[DistribucionDiag] unidad={0} idc19={1} idc20={2} pct19={3} pct20={4} SumaExpensas={5} debitos={6} creditos={7} SaldoAntesExpensas={8} saldoApertura={9} SaldoAlCierre={10}", unidadDiag, idC19, idC20, pC19, pC20, sumExp, debitos, creditos, saldoAntes, saldoApe, saldoCierre));
                        System.Diagnostics.Trace.WriteLine(string.Format("[DistribucionDiag] unidad={0} idc19={1} idc20={2} pct19={3} pct20={4} SumaExpensas={5} debitos={6} creditos={7} SaldoAntesExpensas={8} saldoApertura={9} SaldoAlCierre={10}", unidadDiag, idC19, idC20, pC19, pC20, sumExp, debitos, creditos, saldoAntes, saldoApe, saldoCierre));
                        Console.WriteLine(string.Format("[DistribucionDiag] unidad={0} idc19={1} idc20={2} pct19={3} pct20={4} SumaExpensas={5} debitos={6} creditos={7} SaldoAntesExpensas={8} saldoApertura={9} SaldoAlCierre={10}", unidadDiag, idC19, idC20, pC19, pC20, sumExp, debitos, creditos, saldoAntes, saldoApe, saldoCierre));
                        DiagWrite(string.Format("[DistribucionDiag] unidad={0} idc19={1} idc20={2} pct19={3} pct20={4} SumaExpensas={5} debitos={6} creditos={7} SaldoAntesExpensas={8} saldoApertura={9} SaldoAlCierre={10}", unidadDiag, idC19, idC20, pC19, pC20, sumExp, debitos, creditos, saldoAntes, saldoApe, saldoCierre));
                    }
                }
                catch (Exception exDiag)
                {
                    NLog.LogManager.GetCurrentClassLogger().Debug(exDiag, "[DistribucionDiag] error armando log de linea resultante");
                    System.Diagnostics.Trace.WriteLine(string.Format("[DistribucionDiag] error armando log de linea resultante: {0}", exDiag));
                    Console.WriteLine(string.Format("[DistribucionDiag] error armando log de linea resultante: {0}", exDiag));
                    DiagWrite(string.Format("[DistribucionDiag] error armando log de linea resultante: {0}", exDiag));
                }

                // Billing concepts of this consortium are loaded after the calculations and only
                // affect ConceptosDB and the concept names.
                var consorcioConceptos = db.conceptosfacturacion;
                var conc = consorcioConceptos
                    .Where(c => c.idconsorcio == idConsorcio)
                    .ToList();
                // ConceptosDB is assigned only when at least one concept exists, so otherwise it
                // keeps whatever the report already held.
                if (conc != null && conc.Count > 0)
                {
                    Distribucion.ConceptosDB = conc;
                    foreach (var c in conc)
                    {
                        // Concepts without ExtraData or with a blank EncabezadoColumna keep the
                        // name from result set 3.
                        if (c.ExtraData != null && !string.IsNullOrWhiteSpace(c.ExtraData.EncabezadoColumna))
                        {
                            // The match is by id with result set 3. For example, codigo EXP and
                            // header Expensas A give the name EXP|Expensas A; a billing concept
                            // missing from that set is skipped.
                            var it = Distribucion.Conceptos.FirstOrDefault(x => x.ID == c.id);
                            if (it != null)
                                it.Nombre = c.codigo + "|" + c.ExtraData.EncabezadoColumna;
                        }
                    }
                }
                return Distribucion;
            }
        }
    }
    //--------------------[Service]
}
