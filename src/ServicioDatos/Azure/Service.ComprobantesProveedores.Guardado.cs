/*
 * Saves supplier invoices (proveed_cbtes headers with proveed_cbtes_detalle lines) through a
 * context opened for the given schema, and checks whether selected invoice lines and payment
 * orders still match the database before they are paid. GuardarComprobante builds one invoice from
 * LineaComprobante objects and writes it with a single SaveChanges. GuardarComprobantesProveedores
 * takes raw detail rows, uses each row's ID_CBTE as a kind selector, and writes header, lines,
 * group distributions and unit notes inside one ReadCommitted transaction. Both save methods catch
 * every exception and report failure as null or an empty list instead of throwing. PuedePagarse
 * only reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using ServicioDatos.Azure.Code;
using ModeloDatos.Tipos;
using ModeloDatos;
using System.Data;
using System.Data.Entity;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        /// <summary>
        /// Returns the saved invoice, or null if anything inside the try throws, including a null
        /// lineas.
        /// </summary>
        public proveed_cbtes GuardarComprobante(string schema, int idProveedor, DateTime emision, DateTime vence,
                                                int idUsuario, IList<LineaComprobante> lineas)
        {
            // The culture set here stays on the current thread after the method returns.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            proveed_cbtes ret = null;
            
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                
                try
                {
                    // ID_CBTE starts at -1 until the save. Total and balance are the same sum of
                    // line amounts: lines of 100 and 50.5 give 150.5 for both, and an empty list
                    // gives 0.
                    ret = new proveed_cbtes()
                    {
                        ID_CBTE = -1,
                        CD_CBTE = "FC",
                        CD_CBTE_CONCEPTO = "FP",
                        CD_CONDICION_PAGO = "CT",
                        CD_PROVEEDOR = idProveedor,
                        DT_ALTA = DateTime.Now,
                        DT_EMISION = emision,
                        DT_VENCE = vence,
                        ID_USUARIO_ALTA = idUsuario,
                        LG_ANULADO = false,
                        VL_TOTAL = lineas.Sum(l => l.Importe),
                        VL_SALDO = lineas.Sum(l => l.Importe)
                    };

                    contexto.proveed_cbtes.Add(ret);

                    int nl = 0;

                    foreach (LineaComprobante linea in lineas)
                    {
                        // ID_CBTE is still -1 here. The line is tied to its header by being added
                        // to the header's collection below. NO_LINEA follows input order from 0,
                        // so three lines get 0, 1 and 2, and a null period is stored as an empty
                        // string.
                        proveed_cbtes_detalle detalle = new proveed_cbtes_detalle()
                        {
                            CD_CONSORCIO = linea.IdConsorcio,
                            CD_LIQUIDA_SUBRUBRO = linea.IdSubrubro,
                            CD_PROVEED_DETALLE = idProveedor,
                            DS_CBTE_DETALLE = linea.Detalle,
                            DS_PERIODO = linea.Periodo ?? string.Empty,
                            ID_CBTE = ret.ID_CBTE,
                            ID_UNIDAD = linea.IdUnidad,
                            NO_LINEA = nl++,
                            NO_CBTE_DETALLE = linea.Numero,
                            VL_IMPORTE = linea.Importe,
                            VL_SALDO = linea.Importe,
                            anulado = false,
                            emision = linea.Emision,
                            vencimiento = linea.Vencimiento
                        };

                        ret.proveed_cbtes_detalle.Add(detalle);
                    }

                    // Header and all lines are written in this one call; a failure here also ends
                    // in the null result.
                    contexto.SaveChanges();
                }
                catch
                {
                    ret = null;
                }
            }

            return ret;
        }

        /// <summary>
        /// Input rows are split by ID_CBTE: 0 is an invoice line, 1 is a group distribution for the
        /// line, and any other value becomes a unit charge note. On success the list holds the one
        /// saved invoice; on any exception it is empty and nothing is committed.
        /// </summary>
        public IList<proveed_cbtes> GuardarComprobantesProveedores(string schema, int idProveedor, int idUsuario, IList<proveed_cbtes_detalle> lineas)
        {
            List<proveed_cbtes> ret = new List<proveed_cbtes>();

            try
            {
                using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
                {
                    // The connection is opened up front so the context keeps it open for the
                    // transaction across the several SaveChanges calls below.
                    contexto.Database.Connection.Open();

                    using (var transaccion = contexto.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                    {
                        // Emission and due dates are set to now. Totals only count rows with
                        // ID_CBTE 0, with a null amount as 0: rows (0, 100), (1, 100) and (2, 30)
                        // give a total of 100.
                        proveed_cbtes cbte = new proveed_cbtes()
                        {
                            ID_CBTE = -1,
                            CD_CBTE = "FC",
                            CD_CBTE_CONCEPTO = "FP",
                            CD_CONDICION_PAGO = "CT",
                            CD_PROVEEDOR = idProveedor,
                            DT_ALTA = DateTime.Now,
                            DT_EMISION = DateTime.Now,
                            DT_VENCE = DateTime.Now,
                            ID_USUARIO_ALTA = idUsuario,
                            LG_ANULADO = false,
                            VL_TOTAL = lineas.Where(l => l.ID_CBTE == 0).Sum(l => l.VL_IMPORTE.GetValueOrDefault()),
                            VL_SALDO = lineas.Where(l => l.ID_CBTE == 0).Sum(l => l.VL_IMPORTE.GetValueOrDefault())
                        };

                        contexto.proveed_cbtes.Add(cbte);
                        // Saved at once so the key the database gives the header is available as
                        // idMovimiento and as the lines' ID_CBTE below.
                        contexto.SaveChanges();

                        // A null consorcio maps to -1, so the concept list loads the shared
                        // concepts (idconsorcio -1) plus those of every consorcio in the input.
                        var idsConsorcios = lineas.Select(l => l.CD_CONSORCIO.GetValueOrDefault(-1));
                        var conceptos = contexto.conceptosfacturacion.Where(c => c.idconsorcio == -1 || idsConsorcios.Contains(c.idconsorcio)).ToList();
                        bool existe = false;
                        // The period is replaced only by an invoice row with a consorcio above 0;
                        // group rows and notes use whatever value the last such row left.
                        periodos periodo = new periodos();

                        // Sorting by NO_LINEA then ID_CBTE puts each line's invoice row (0) before
                        // its group row (1) and notes, so the period and existe are set before
                        // they are used.
                        foreach (var linea in lineas.OrderBy(l => l.NO_LINEA).ThenBy(l => l.ID_CBTE).ToList())
                        {
                            if (linea.ID_CBTE == 0)
                            {
                                if (linea.CD_CONSORCIO > 0)
                                    periodo = ObtenerPeriodoActualConsorcio(schema, linea.CD_CONSORCIO.Value);

                                // Reset on each invoice row, so the first group row after it
                                // inserts the distribution and later group rows for it update.
                                existe = false;

                                var detalle = new proveed_cbtes_detalle()
                                    {
                                        CD_CONSORCIO = linea.CD_CONSORCIO,
                                        CD_LIQUIDA_SUBRUBRO = linea.CD_LIQUIDA_SUBRUBRO,
                                        CD_PROVEED_DETALLE = linea.CD_PROVEED_DETALLE,
                                        DS_CBTE_DETALLE = linea.DS_CBTE_DETALLE,
                                        DS_PERIODO = linea.DS_PERIODO,
                                        ID_CBTE = cbte.ID_CBTE,
                                        ID_UNIDAD = linea.ID_UNIDAD,
                                        NO_LINEA = linea.NO_LINEA,
                                        NO_CBTE_DETALLE = linea.NO_CBTE_DETALLE,
                                        VL_IMPORTE = linea.VL_IMPORTE.GetValueOrDefault(),
                                        VL_SALDO = linea.VL_SALDO.GetValueOrDefault(),
                                        anulado = false,
                                        emision = linea.emision,
                                        vencimiento = linea.vencimiento
                                    };

                                cbte.proveed_cbtes_detalle.Add(detalle);
                            }
                            else if (linea.ID_CBTE == 1)
                            {
                                // One row is added per non-void group of the consorcio. Only the
                                // group whose id equals CD_LIQUIDA_SUBRUBRO gets the amount:
                                // groups 4, 5 and 6 with subrubro 5 and amount 80 give 0, 80 and
                                // 0. A null consorcio or subrubro throws here and ends in the
                                // empty result.
                                if (!existe)
                                {
                                    foreach (var g in contexto.liquida_grupos.Where(g => g.CD_CONSORCIO == linea.CD_CONSORCIO && !g.LG_ANULADO).ToList())
                                    {
                                        contexto.movimientos_por_grupo.Add(new movimientos_por_grupo()
                                        {
                                            idConsorcio = linea.CD_CONSORCIO.Value,
                                            idMovimiento = cbte.ID_CBTE,
                                            idPeriodo = periodo.periodo,
                                            idGrupo = g.id,
                                            importe = g.id == linea.CD_LIQUIDA_SUBRUBRO.Value ? linea.VL_IMPORTE.GetValueOrDefault() : 0,
                                            nroLinea = linea.NO_LINEA,
                                            tipo = (short)TipoImputacion.Comprobantes
                                        });
                                    }

                                    // Saved now because the lookup in the branch below queries the
                                    // database, which does not see rows that are only added.
                                    contexto.SaveChanges();
                                    existe = true;
                                }
                                else
                                {
                                    // Existe el registro y hay que actualizarlo.
                                    var movGrupo = contexto.movimientos_por_grupo
                                            .FirstOrDefault(m => m.idConsorcio == linea.CD_CONSORCIO &&
                                                                 m.idGrupo == linea.CD_LIQUIDA_SUBRUBRO &&
                                                                 m.idMovimiento == cbte.ID_CBTE &&
                                                                 m.idPeriodo == periodo.periodo &&
                                                                 m.nroLinea == linea.NO_LINEA &&
                                                                 m.tipo == (short)TipoImputacion.Comprobantes);

                                    // If no matching distribution row is found, the amount is left
                                    // unchanged; the change is written by the final SaveChanges.
                                    if (movGrupo != null)
                                        movGrupo.importe = linea.VL_IMPORTE.GetValueOrDefault();
                                }
                            }
                            else
                            {
                                // A subrubro of -1 picks the shared concept with code "ND", any
                                // other value of 0 or less picks the shared "DI", and a positive
                                // value picks the concept with that id. If no concept or user is
                                // found, the property access throws and the method returns the
                                // empty list.
                                var concepto = conceptos.FirstOrDefault(c =>
                                    linea.CD_LIQUIDA_SUBRUBRO.Value <= 0 ?
                                        linea.CD_LIQUIDA_SUBRUBRO.Value == -1 ? c.codigo == "ND" && c.idconsorcio == -1 : c.codigo == "DI" && c.idconsorcio == -1
                                        :
                                        c.id == linea.CD_LIQUIDA_SUBRUBRO.Value);

                                // Registrar en UNIDADES_CBTES
                                unidades_cbtes nota = new unidades_cbtes()
                                {
                                    CD_CBTE = "FC",
                                    CD_CBTE_CONCEPTO = concepto.codigo,
                                    CD_CONSORCIO = linea.CD_CONSORCIO,
                                    CD_USUARIO_ALTA = contexto.usuarios.SingleOrDefault(u => u.ID_USUARIO == idUsuario).CD_USUARIO,
                                    DS_CBTE_DETALLE = linea.DS_CBTE_DETALLE,
                                    DT_ALTA = DateTime.Now,
                                    DT_EMISION = DateTime.Now,
                                    DT_VENCE = linea.vencimiento,
                                    ID_PERIODO = periodo.periodo,
                                    ID_UNIDAD = linea.ID_UNIDAD,
                                    LG_ANULADO = false,
                                    TP_INGRESO = "M",
                                    VL_TOTAL = linea.VL_IMPORTE.GetValueOrDefault(),
                                    VL_SALDO = linea.VL_IMPORTE.GetValueOrDefault(),
                                    idConcepto = concepto.id
                                };

                                // The note takes its period from the last invoice row processed,
                                // not from its own consorcio.
                                contexto.unidades_cbtes.Add(nota);
                            }
                        }

                        // Writes the detail lines, updated distribution amounts and notes in one
                        // batch inside the transaction.
                        contexto.SaveChanges();

                        // Clearing each line's link back to its header leaves a returned graph
                        // with no header-line-header cycle.
                        foreach (var detalle in cbte.proveed_cbtes_detalle)
                        {
                            detalle.proveed_cbtes = null;
                        }
                        ret.Add(cbte);
                        // Commit comes last; an exception before it leaves the transaction
                        // uncommitted, and disposing it rolls the work back.
                        transaccion.Commit();
                    }
                }

                return ret;
            }
            catch (System.Exception)
            {
                return new List<proveed_cbtes>();
            }
        }

        /// <summary>
        /// Returns false when any matching invoice line (by Id and Linea) or payment order (by Id)
        /// is void or its stored balance, rounded to 2 decimals, differs from the caller's Saldo;
        /// otherwise true. Null or empty lists skip their check, and items not found in the
        /// database are not checked.
        /// </summary>
        public bool PuedePagarse(string schema, List<TComprobacionPago> cbtes, List<TComprobacionPago> pagos)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                if (cbtes != null && cbtes.Count > 0)
                {
                    var _id = cbtes[0].Id;
                    var _linea = cbtes[0].Linea;

                    // The per-item filters are joined with Union into one query, which runs only
                    // when enumerated below; Union also drops duplicate rows.
                    var cbtesBD = contexto.proveed_cbtes_detalle.Where<proveed_cbtes_detalle>(cbte => cbte.ID_CBTE == _id && cbte.NO_LINEA == _linea);

                    if (cbtes.Count > 1)
                    {
                        for (int c = 1; c < cbtes.Count; c++)
                        {
                            var _idCbte = cbtes[c].Id;
                            var _lineaCbte = cbtes[c].Linea;
                            var cbteBD = contexto.proveed_cbtes_detalle.Where<proveed_cbtes_detalle>(l => l.ID_CBTE == _idCbte && l.NO_LINEA == _lineaCbte);
                            cbtesBD = cbtesBD.Union<proveed_cbtes_detalle>(cbteBD);
                        }
                    }

                    foreach (var cbteOriginal in cbtesBD)
                    {
                        // A match always exists, since each database row was fetched by these same
                        // keys; with duplicate keys in cbtes the first entry is used.
                        var cbteUsuario = cbtes.FirstOrDefault(c => c.Id == cbteOriginal.ID_CBTE && c.Linea == cbteOriginal.NO_LINEA);

                        if (cbteOriginal.anulado)
                            return false;

                        // Both sides are rounded to 2 decimals first, so 100.004 against 100.00
                        // passes while 100.01 against 100.00 fails.
                        if (Math.Round(cbteOriginal.VL_SALDO.GetValueOrDefault(), 2) != Math.Round(cbteUsuario.Saldo, 2))
                            return false;
                    }
                }

                if (pagos != null && pagos.Count > 0)
                {
                    var _id = pagos[0].Id;

                    // Built the same way as the invoice query, matching payment orders by id
                    // alone.
                    var pagosBD = contexto.proveed_opago.Where<proveed_opago>(pago => pago.id == _id);

                    if (pagos.Count > 1)
                    {
                        for (int p = 1; p < pagos.Count; p++)
                        {
                            var _idPago = pagos[p].Id;
                            var pagoBD = contexto.proveed_opago.Where<proveed_opago>(l => l.id == _idPago);
                            pagosBD = pagosBD.Union<proveed_opago>(pagoBD);
                        }
                    }

                    foreach (var pagoOriginal in pagosBD)
                    {
                        var pagoUsuario = pagos.FirstOrDefault(p => p.Id == pagoOriginal.id);

                        if (pagoOriginal.anulado)
                            return false;

                        // For payment orders the stored aCuenta amount is what the caller's Saldo
                        // must match.
                        if (Math.Round(pagoOriginal.aCuenta, 2) != Math.Round(pagoUsuario.Saldo, 2))
                            return false;
                    }
                }
            }

            // Also reached when both lists are null or empty.
            return true;
        }
    }
}
