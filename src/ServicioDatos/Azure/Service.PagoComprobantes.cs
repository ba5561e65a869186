/*
 * Records a payment to a supplier inside one database transaction and returns the new movement id
 * and payment order id, or negative codes when it refuses. When documents are given and the
 * on-account box is off, it writes a credit movement with its payment order, an optional change
 * line, one detail per document (reducing that document's pending balance) and one cash value row
 * per payment line. Otherwise it writes an on-account payment order with its own movement, detail
 * and value rows. Both paths then update the status of orders tied to the same documents or
 * cheques, and only after that commit.
 */
using System.ServiceModel;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Serialization;
using System.Threading;
using AdministracionGlobal;
using AdministracionGlobal.Ayudantes;
using ModeloDatos;
using NLog;
using System.Transactions;
using ServicioDatos.Azure;
using ServicioDatos.Azure.Code;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using Npgsql;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using EFExtensions;
namespace ServicioDatos.Azure;

public partial class Service : IService
{
  
/// <summary>
/// Returns (-2, -1) when the values offered fall short of the amount due, and (-1, -1) when a
/// document's stored balance no longer matches the balance the caller sent. On success, Item1 is
/// idMov and Item2 the id of poA. Any exception inside the transaction reaches the caller as one
/// generic FaultException. An idCaja of 0 means the user's assigned cash box is used, and an
/// idOrden of -1 means no specific order is being applied.
/// </summary>
public Tuple<int, int> PagarComprobante(string schema, IList<TDetalleComprobanteProveedor> dets, List<LineaPago> lineasPago, decimal totalValores,
      bool chbACuenta, short idCaja, int idUsuario, decimal _totalAPagar, int idProveedor, int idOrden)
    {
        // Sets the invariant culture on the current thread for the rest of the call, so the
        // "yyyy-MM" periods and the date round trip in the on-account branch do not depend on the
        // server's regional settings. The culture is not reset afterwards.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        // Both sides are rounded to cents before comparing, so 949.996 offered against 950.00 due
        // counts as enough. 949.99 does not, and it ends the call before any database work.
        if (Math.Round(totalValores, 2) < Math.Round(_totalAPagar, 2))
        {
            return new Tuple<int, int>(-2,-1);
        }

        // The context comes from the schema passed in, and the finally block disposes of it
        // whatever path the call takes after this point.
        var contexto = Modelo.ObtenerContexto(schema);
          int idMov = -1;
          try
            {
                // poA starts as an empty instance, so it has a value to return even when neither
                // branch below creates one.
                ModeloDatos.proveed_opago poA = new proveed_opago();
                // RequiresNew gives this payment its own transaction even if the caller has one.
                // Every SaveChanges below writes inside it. Each early return that skips Complete
                // lets the scope roll back all rows already saved in this call.
                using (TransactionScope transaccionPago = new TransactionScope(TransactionScopeOption.RequiresNew))
                {
                    try
                    {
                    // Opening the connection by hand keeps one connection for every query and
                    // SaveChanges in the scope, so they all enlist in the same transaction.
                    contexto.Database.Connection.Open();

                    // The document path runs only when there is at least one document and the
                    // on-account box is off. An on-account request that also carries documents
                    // goes to the else branch, though the order update below still loops over
                    // those documents.
                    if (dets.Count > 0 && !chbACuenta)
                    {
                        int linea = 0;
                        var vuelto = default(decimal);
                        // Any excess over the amount due becomes change. Offering 1000 against 950
                        // gives vuelto 50, while an exact or rounded-equal amount leaves it at 0,
                        // and no change rows are written.
                        if (Math.Round(totalValores, 2) > Math.Round(_totalAPagar, 2))
                            vuelto = totalValores - _totalAPagar;

                        // An explicit idCaja wins over the user's assigned box. With idCaja 0 and
                        // no assignment, the FaultException thrown below is replaced by the
                        // generic one in the outer catch, so the caller never sees this message.
                        var usuarioCaja = contexto.usuarios_caja.FirstOrDefault(c => c.ID_USUARIO == idUsuario);
                        if (usuarioCaja != null)
                        {
                            idCaja = (idCaja == 0 ? usuarioCaja.ID_CAJA : idCaja);
                        }
                        else
                        {
                            if (idCaja == 0)
                                throw new FaultException("No se especificó caja y el usuario no tiene una caja asignada");
                        }
                        // The credit movement is created for _totalAPagar, not for the values
                        // received. The change block below raises its total to match what was
                        // handed over.
                        movimientos mov = movimientos.Createmovimientos(-3, (int)TipoMovimiento.TipoCredito, DateTime.Now, "Pago a proveedor", DateTime.Now.ToString("yyyy-MM"), _totalAPagar, DateTime.Now,
                            false, idCaja, idUsuario, (int)TipoMovimiento.compra_remito_mayordisponible, -1);
                        contexto.movimientos.Add(mov);

                        // poA is built from mov's current id and period. The navigation assignment
                        // below also ties the two when they are saved together.
                        poA = proveed_opago.Createproveed_opago(-3, mov.id, idProveedor, DateTime.Now, mov.idPeriodoCaja, idCaja, _totalAPagar, 0, idUsuario, false, 1);
                        contexto.proveed_opago.Add(poA);
                        poA.movimientos = mov;
                        // This first save gives mov and poA their stored ids, which idMov,
                        // mov.idDoc and every later detail row depend on.
                        contexto.SaveChanges();
                        // idMov is read only after the save, and every value row's ID_MOVIM and
                        // default number come from it.
                        idMov = mov.id;

                        var pod = new proveed_opago_detalles();
                        var movd = new movimientos_detalle();
                        // Change is recorded as a second payment order for -vuelto on the same
                        // movement, plus a payment-order detail and a movement detail at linea 0.
                        // The document lines that follow therefore start at linea 1.
                        if (vuelto > 0)
                        {
                            var poaV = ModeloDatos.proveed_opago.Createproveed_opago(-3, mov.id, idProveedor, DateTime.Now, mov.idPeriodoCaja, idCaja, -vuelto, -vuelto,
                                idUsuario, false, 2);
                            contexto.proveed_opago.Add(poaV);
                            poaV.movimientos = mov;
                            // With 950 due and 1000 offered, mov.total goes from 950 to 1000, the
                            // sum of the values registered below.
                            mov.total += vuelto;
                            contexto.SaveChanges();
                            // poA.id is known only after the preceding save. The next SaveChanges
                            // stores idDoc.
                            mov.idDoc = poA.id;
                            // The detail is created with poA.id, but its navigation is set to
                            // poaV, the change order.
                            var podc = ModeloDatos.proveed_opago_detalles.Createproveed_opago_detalles(poA.id, (short) linea, (short) linea, -vuelto, -1, 0, 2, -1, DateTime.Now);
                            contexto.proveed_opago_detalles.Add(podc);
                            podc.proveed_opago = poaV;

                            // The change line carries vuelto with the supplier and poaV.id and no
                            // consortium or unit, using the same -1 and "00-000" values as the
                            // on-account branch.
                            movd = movimientos_detalle.Createmovimientos_detalle(mov.id, linea, vuelto, idProveedor, -1, DateTime.Now.ToString("yyyy-MM"), -1, -1, 0, -1, 2, poaV.id);
                            contexto.movimientos_detalle.Add(movd);
                            movd.movimientos = mov;
                            movd.idConcepto = -1;
                            movd.idConsorcio = -1;
                            movd.idUnidad = "00-000";
                            linea++;
                        }
                        decimal elTotal = 0;
                        // Each document becomes one movement detail and, for the three handled
                        // types, one payment-order detail at the current linea, with its pending
                        // balance checked and reduced. Any mismatch returns (-1, -1) and rolls
                        // back everything saved so far.
                        foreach (var _det in dets)
                        {
                            int tipoPago = _det.tipoPago;
                            decimal aPagar = _det.pagar;
                            string periodo = "";
                            try
                            {
                                // The period comes from the database function for the document's
                                // consortium.
                                periodo = Modelo.EjecutarFuncionEscalar<string>(contexto, "PeriodoEnCursoConsorcio", new Dictionary<string, object>() {
                                                                                                { "idConsorcio", _det.CD_CONSORCIO },
                                }, false, false);
                            }
                            catch
                            {
                                // If the period call fails for any reason, the current month is
                                // used instead.
                                periodo = DateTime.Now.ToString("yyyy-MM");
                            }

                          // A credit note contributes 0 to this movement detail, since its value
                          // is booked through the separate income movement created below. Every
                          // other type books the amount being paid.
                          movd = movimientos_detalle.Createmovimientos_detalle(mov.id, linea, tipoPago != (int)TNegocio.TIPO_COMPROBANTE.Nota_de_Crédito ? aPagar : 0, _det.CD_PROVEED_DETALLE,
                                _det.ID_CBTE, periodo, -1, _det.CD_LIQUIDA_SUBRUBRO, _det.NO_LINEA, -22, tipoPago != (int)TNegocio.TIPO_COMPROBANTE.Nota_de_Crédito ? -1 : 40, poA.id);
                            // The foreign key is cleared, and the movimientos navigation set a few
                            // lines below links the row to mov when it is saved.
                            movd.idMovimiento = 0;
                            contexto.movimientos_detalle.Add(movd);
                            movd.idConcepto = -1;
                            movd.idConsorcio = _det.CD_CONSORCIO;
                            movd.idUnidad = _det.ID_UNIDAD;
                            movd.movimientos = mov;
                            contexto.SaveChanges();

                            // Types other than invoice, payment order and credit note keep their
                            // movement detail but get no balance change and no payment-order
                            // detail.
                            if (tipoPago == (int)TNegocio.TIPO_COMPROBANTE.Factura)
                            {
                                var pcbtedetalle = new proveed_cbtes_detalle();
                                pcbtedetalle = contexto.proveed_cbtes_detalle.FirstOrDefault(c => c.ID_CBTE == _det.ID_CBTE && c.NO_LINEA == _det.NO_LINEA);
                                // The stored balance must equal, to the cent, the one the caller
                                // read. If it changed in between, the call returns (-1, -1)
                                // without Complete, undoing this payment. A missing row makes the
                                // dereference throw, which surfaces as the generic fault.
                                if (Math.Round(pcbtedetalle.VL_SALDO.GetValueOrDefault(), 2) != Math.Round(_det.VL_SALDO, 2))
                                {
                                    return new Tuple<int, int>(-1, -1); // No debería pasar nunca, pero por si acaso...
                                }
                                // The balance is lowered by the amount paid and floored at zero,
                                // so a balance of 500 with 600 paid ends at 0, not -100.
                                pcbtedetalle.VL_SALDO -= aPagar;
                                if (pcbtedetalle.VL_SALDO < 0)
                                {
                                    pcbtedetalle.VL_SALDO = 0;
                                }

                                var pcbte = contexto.proveed_cbtes.FirstOrDefault(c => c.ID_CBTE == _det.ID_CBTE);

                                pod = ModeloDatos.proveed_opago_detalles.Createproveed_opago_detalles(poA.id, (short)linea, (short)linea,
                                    aPagar, pcbte.ID_CBTE, (short)_det.NO_LINEA, 1, _det.CD_LIQUIDA_SUBRUBRO, _det.fecha);
                                contexto.proveed_opago_detalles.Add(pod);
                                movd.idRecibo = poA.id;
                                pod.proveed_opago = poA;


                            }
                            else
                            if (tipoPago == (int)TNegocio.TIPO_COMPROBANTE.Orden_de_Pago)
                            {
                                var pocAC = new proveed_opago();
                                pocAC = contexto.proveed_opago.FirstOrDefault(o => o.id == _det.ID_CBTE);
                                // For a payment order, the balance checked and reduced is its
                                // aCuenta, compared to the cent with the caller's VL_SALDO. A
                                // missing order throws as above.
                                if (Math.Round(pocAC.aCuenta, 2) != Math.Round(_det.VL_SALDO, 2))
                                {
                                    return new Tuple<int, int>(-1, -1);
                                }
                                pocAC.aCuenta -= aPagar;
                                // Here the clamp runs the other way: any positive result is set to
                                // 0, so aCuenta can only end at or below zero.
                                if (pocAC.aCuenta > 0)
                                {
                                    pocAC.aCuenta = 0;
                                }
                                // The movement detail points to the consumed payment order, while
                                // the new payment-order detail belongs to poA and references
                                // pocAC.id.
                                movd.idRecibo = pocAC.id;
                                pod = ModeloDatos.proveed_opago_detalles.Createproveed_opago_detalles(poA.id, (short)linea, (short)linea,
                                    aPagar, pocAC.id, (short)_det.NO_LINEA, 12, _det.CD_LIQUIDA_SUBRUBRO, _det.fecha);
                                contexto.proveed_opago_detalles.Add(pod);
                                pod.proveed_opago = poA;
                            }
                            else if (tipoPago == (int)TNegocio.TIPO_COMPROBANTE.Nota_de_Crédito)
                            {
                                var poCNC = new proveed_cbtes_detalle();
                                poCNC = contexto.proveed_cbtes_detalle.FirstOrDefault(c => c.ID_CBTE == _det.ID_CBTE && c.NO_LINEA == _det.NO_LINEA);
                                // This is the same cent-level balance check as for invoices, made
                                // on the credit note's own detail line.
                                if (Math.Round(poCNC.VL_SALDO.GetValueOrDefault(), 2) != Math.Round(_det.VL_SALDO, 2))
                                {
                                    return new Tuple<int, int>(-1, -1); // No debería pasar nunca, pero por si acaso...
                                }
                                poCNC.VL_SALDO -= aPagar;

                                // As with payment orders, a positive result is reset to 0, so this
                                // step never leaves a credit note's balance above zero.
                                if (poCNC.VL_SALDO > 0)
                                {
                                    poCNC.VL_SALDO = 0;
                                }
                                // Se resta el monto de la nota de credito y se agrega al Total
                                elTotal += -aPagar;
                                movimientos movNC = new movimientos();
                                movimientos_detalle movdNC = new movimientos_detalle();
                                caja_movim_valores cmv = new caja_movim_valores();
                                //crear movimiento de ingreso a caja 
                                int maxMov = (contexto.movimientos.Max(m => m.id)) + 1;
                                // The income movement is a debit for -aPagar tied to the credit
                                // note's id, so each applied credit note leaves its own movement
                                // beside the payment's credit movement.
                                movNC = movimientos.Createmovimientos(maxMov, (int)TipoMovimiento.TipoDebito, DateTime.Now, "Ingreso por aplicación de NC.", DateTime.Now.ToString("yyyy-MM"),
                                    -aPagar, DateTime.Now, false, idCaja, idUsuario, 3, poCNC.ID_CBTE);
                                contexto.movimientos.Add(movNC);
                                contexto.SaveChanges();

                                // The document's movement detail records the income movement's id
                                // in idValor, which exists only after the save just above.
                                movd.idValor = movNC.id;
                                string periodoNC = "";
                                try {
                                    periodoNC = Modelo.EjecutarFuncionEscalar<string>(contexto, "PeriodoEnCursoConsorcio", new Dictionary<string, object>() {
                                                                                                    { "idConsorcio", poCNC.CD_CONSORCIO },
                    }, false, false);
                                }
                                catch
                                {
                                    periodoNC = DateTime.Now.ToString("yyyy-MM");
                                }
                                // The income movement's single detail takes its amount from
                                // movNC.total and its consortium and unit from the credit-note
                                // line. Its period is resolved the same way as the document's.
                                movdNC = movimientos_detalle.Createmovimientos_detalle(movNC.id, 0, movNC.total, idProveedor, poCNC.ID_CBTE,periodoNC , -1,
                                    _det.CD_LIQUIDA_SUBRUBRO, 0, -1, 20, poA.id);
                                movdNC.anulado = false;
                                movdNC.descripcion = "Ingreso por aplicación de NC.";
                                movdNC.idConcepto = -1;
                                movdNC.idConsorcio = poCNC.CD_CONSORCIO;
                                movdNC.idUnidad = poCNC.ID_UNIDAD;
                                contexto.movimientos_detalle.Add(movdNC);
                                movdNC.movimientos = movNC;

                                // A credit note with no header row makes this dereference throw,
                                // ending in the generic fault.
                                var pcbte = contexto.proveed_cbtes.FirstOrDefault(c => c.ID_CBTE == _det.ID_CBTE);

                                // Crear proveed_opago_detalles
                                pod = ModeloDatos.proveed_opago_detalles.Createproveed_opago_detalles(poA.id, (short) linea, (short) linea,
                                  aPagar, pcbte.ID_CBTE, (short) _det.NO_LINEA, 13, _det.CD_LIQUIDA_SUBRUBRO, _det.fecha);
                                    contexto.proveed_opago_detalles.Add(pod);
                                pod.proveed_opago = poA;
                                movd.idRecibo = poA.id;
                            }
                            // Saves this document's balance change and payment-order detail. linea
                            // then advances so the next document takes the next number.
                            contexto.SaveChanges();
                            linea++;
                        }
                        // Crear los valores del movimiento de caja
                        if (lineasPago.Count > 0)
                        {
                            // Each payment line becomes one caja_movim_valores row on mov, whose
                            // id is built from the value code, bank and number.
                            foreach (var lp in lineasPago)
                            {
                                var mov_val = new caja_movim_valores();

                                string tit = (lp.TitularValor != null ? lp.TitularValor : "");
                                string cd_valor = lp.CodigoValor;
                              DateTime vencimiento = lp.VencimientoValor;
                                int no_comprobante = 0;

                              // A missing or non-numeric number leaves no_comprobante at 0, which
                              // makes the value fall back to idMov for its number.
                              Int32.TryParse(lp.NumeroValor, out no_comprobante);
                                string cd_banco = "";
                                string id_valor = "";
                                string cd_valor_r = cd_valor;
                                int no_valor = 0;
                                int idCheque = -1;
                                // Without DatosValor, only "EF" values get an id and a bank. Any
                                // other code keeps an empty id_valor and cd_banco.
                                if (lp.DatosValor != null)
                                {
                                    // An "EC" value reuses the id and bank from DatosValor and
                                    // carries the cheque id, which the switch below uses to update
                                    // the matching caja_valores row.
                                    if (cd_valor == "EC")
                                    {
                                        cd_banco = lp.DatosValor.CodigoBanco;
                                        id_valor = lp.DatosValor.IdValor;
                                        no_valor = no_comprobante;
                                        idCheque = lp.IdCheque;
                                    }
                                    else
                                    {
                                        // A "CH" value is stored under code "CP" with its bank,
                                        // "BD" keeps its code with its bank, and every other code
                                        // gets bank "000".
                                        if (cd_valor == "CH")
                                        {
                                            cd_banco = lp.DatosValor.CodigoBanco;
                                            cd_valor_r = "CP";
                                        }
                                        else if (cd_valor == "BD")
                                        {
                                            cd_banco = lp.DatosValor.CodigoBanco;
                                        }
                                        else
                                        {
                                            cd_banco = "000";
                                        }
                                        id_valor = cd_valor_r + '-' + cd_banco;
                                     no_valor = no_comprobante != 0 ? no_comprobante : idMov;
                                  // For example, code "CH", bank "011" and number "1234" give
                                  // "CP-011-1234" and no_valor 1234. With number "abc" and idMov
                                  // 57, they give "CP-011-00000057" and no_valor 57.
                                  id_valor += no_comprobante == 0 ? ("-" + idMov.ToString("00000000")) : "-" + no_valor;
                                    }
                                }
                                // "EF" always gets bank "000" and an id built the same way,
                                // whether or not DatosValor was given. When DatosValor is present,
                                // this repeats the result of the branch above.
                                if (cd_valor == "EF")
                                {
                                    cd_banco = "000";
                                    id_valor = cd_valor_r + '-' + cd_banco;
                                  no_valor = no_comprobante != 0 ? no_comprobante : idMov;
                              id_valor += no_comprobante == 0 ? ("-" + idMov.ToString("00000000")) : "-" + no_valor;
                                }
                                decimal importe = lp.MontoValor;

                                // CD_BANCO_CUENTA starts at -1, and only "CP" and "BD" values that
                                // carry DatosValor replace it below.
                                mov_val = new caja_movim_valores
                                {
                                    ID_MOVIM = idMov,
                                    ID_VALOR = id_valor,
                                    VL_IMPORTE = importe,
                                    CD_BANCO_CUENTA = -1,
                                    conciliado = false,
                                    CD_VALOR = cd_valor_r,
                                    DS_TITULAR = !String.IsNullOrEmpty(tit) ? tit : " ",
                                    DT_EMISION = DateTime.Now,
                                    CD_BANCO = cd_banco,
                                    DT_VENCE = vencimiento,
                                    ID_CAJA = idCaja,
                                    NO_VALOR = no_valor,
                                    id_cheque = idCheque
                            };
                            contexto.caja_movim_valores.Add(mov_val);
                            mov_val.movimientos = mov;
                                // Only values that carry DatosValor get bank account data or a
                                // cheque update.
                                if (lp.DatosValor != null)
                                {
                                    var dv = lp.DatosValor;
                                    // The switch runs on the stored code, so an input "CH" arrives
                                    // as "CP". An "EC" value is rewritten to "CH", and the cheque
                                    // it names in caja_valores gets state "E". A cheque id with no
                                    // row throws and ends in the generic fault.
                                    switch (mov_val.CD_VALOR)
                                    {
                                        case "CP":
                                            mov_val.CD_BANCO = dv.CodigoBanco;
                                            mov_val.CD_BANCO_CUENTA = dv.CodigoBancoCuenta;
                                            break;
                                        case "EC":
                                            mov_val.CD_VALOR = "CH";
                                            var cCheque = contexto.caja_valores.FirstOrDefault(c => c.id == mov_val.id_cheque);
                                            cCheque.CD_VALOR_ESTADO = "E";
                                            break;
                                        case "BD":
                                            mov_val.CD_BANCO = dv.CodigoBanco;
                                            mov_val.CD_BANCO_CUENTA = dv.CodigoBancoCuenta;
                                            break;

                                    }
                                }

                                // Each value row is saved as soon as it is built.
                                contexto.SaveChanges();
                            }
                        }
                    }
                    else if (chbACuenta || (dets.Count == 0 && totalValores > 0))
                    {
                        // idCaja 0 falls back to the user's assigned box. With none, the fault is
                        // thrown, but as elsewhere the outer catch replaces its message.
                        if (idCaja == 0)
                            idCaja = contexto.usuarios_caja.FirstOrDefault(c => c.ID_USUARIO == idUsuario)?.ID_CAJA
                                ?? throw new FaultException("No se especificó caja y el usuario no tiene una caja asignada");
                        var mov = new movimientos();
                        var movd = new movimientos_detalle();
                        var poAC = new proveed_opago_detalles();

                        // Ids here are the maximum plus one, or 1 for an empty table. Count and
                        // Any guard the Max calls, which would fail on an empty set.
                        int tope = contexto.proveed_opago.Count() > 0 ? (contexto.proveed_opago.Max(p => p.id) + 1) : 1;
                        // The on-account payment order is recorded with -totalValores in both
                        // amounts, using the id of an empty movimientos instance. Its tie to the
                        // real movement comes from the navigation assignment after mov is created.
                        poA = proveed_opago.Createproveed_opago(tope, mov.id, idProveedor,
                            DateTime.Now, DateTime.Now.ToString("yyyy-MM"), idCaja, -totalValores, -totalValores, idUsuario, false, 2);
                        contexto.proveed_opago.Add(poA);

                        int maxId = (contexto.movimientos.Any()) ? ((contexto.movimientos.Max(m => m.id)) + 1) : 1;

                        // The movement is for the full totalValores, since nothing is settled
                        // against documents here.
                        mov = movimientos.Createmovimientos(maxId, (int)TipoMovimiento.TipoCredito, DateTime.Now, "Pago a cuenta a proveedor", DateTime.Now.ToString("yyyy-MM"), totalValores,
                            DateTime.Now, false, idCaja, idUsuario, 2, poA.id);
                        contexto.movimientos.Add(mov);
                        poA.movimientos = mov;
                        contexto.SaveChanges();
                        idMov = mov.id;
                        // mov.idDoc is set again after the save, and the next SaveChanges stores
                        // it.
                        mov.idDoc = poA.id;
                      // A single payment-order detail at linea 0 holds -totalValores. A single
                      // movement detail holds +totalValores for the supplier, with no consortium
                      // or unit.
                      poAC = ModeloDatos.proveed_opago_detalles.Createproveed_opago_detalles(poA.id, 0, 0, -totalValores, -1, 0, 2, -1, DateTime.Now);

                        movd = movimientos_detalle.Createmovimientos_detalle(mov.id, 0, totalValores, idProveedor, -1, DateTime.Now.ToString("yyyy-MM"), -1, -1,
                            0, -1, 1, poA.id);
                      movd.idConsorcio = -1;

                        contexto.proveed_opago_detalles.Add(poAC);
                        contexto.movimientos_detalle.Add(movd);
                        poAC.proveed_opago = poA;
                        movd.movimientos = mov;
                        movd.idConcepto = -1;
                        movd.idConsorcio = -1;
                        movd.idUnidad = "00-000";

                        contexto.SaveChanges();

                        // Builds value rows the same way as the document path.
                        if (lineasPago.Count > 0)
                        {
                            foreach (var lpac in lineasPago)
                            {
                                var mov_val_AC = new caja_movim_valores();
                                string tit = (lpac.TitularValor != null ? lpac.TitularValor : "");
                                string cd_valor = lpac.CodigoValor;
                                DateTime vencimiento = lpac.VencimientoValor;
                                // The expiry date is printed and parsed back with the current
                                // culture, which this method set to invariant. If parsing fails,
                                // TryParse sets vencimiento to DateTime.MinValue rather than
                                // keeping the caller's date.
                                DateTime.TryParse(lpac.VencimientoValor.ToString(), CultureInfo.CurrentCulture.DateTimeFormat, DateTimeStyles.AssumeLocal, out vencimiento);
                                int no_comprobante = 0;
                                Int32.TryParse(lpac.NumeroValor, out no_comprobante);
                                string cd_banco = "";
                                string id_valor = "";
                                string cd_valor_r = cd_valor;
                                int no_valor = 0;
                                int idCheque = -1;
                                if (lpac.DatosValor != null)
                                {
                                    if (cd_valor == "EC")
                                    {
                                  cd_banco = lpac.DatosValor.CodigoBanco;
                                  id_valor = lpac.DatosValor.IdValor;
                                        no_valor = no_comprobante;
                                        idCheque = lpac.IdCheque;
                                    }
                                    else
                                    {
                                        if (cd_valor == "CH")
                                        {
                                            cd_banco = lpac.DatosValor.CodigoBanco;
                                            cd_valor_r = "CP";
                                        }
                                        else if (cd_valor == "BD")
                                        {
                                            cd_banco = lpac.DatosValor.CodigoBanco;
                                        }
                                        else
                                        {
                                            cd_banco = "000";
                                        }
                                        id_valor = cd_valor_r + '-' + cd_banco;
                                  no_valor = no_comprobante != 0 ? no_comprobante : idMov;
                                  id_valor += no_comprobante == 0 ? ("-" + idMov.ToString("00000000")) : "-" + no_valor;
                                }
                                }
                                if (cd_valor == "EF")
                                {
                                    cd_banco = "000";
                                    id_valor = cd_valor_r + '-' + cd_banco;
                              no_valor = no_comprobante != 0 ? no_comprobante : idMov;
                              id_valor += no_comprobante == 0 ? ("-" + idMov.ToString("00000000")) : "-" + no_valor;
                          }
                                decimal importe = lpac.MontoValor;

                                // The initializer sets only some fields. The rest, including the
                                // final id_cheque that replaces the -1 set here, are assigned
                                // right after it.
                                mov_val_AC = new caja_movim_valores
                                {
                                    ID_MOVIM = idMov,
                                    ID_VALOR = id_valor,
                                    VL_IMPORTE = importe,
                                    CD_BANCO_CUENTA = -1,
                                    conciliado = false,
                                id_cheque = -1};
                              mov_val_AC.CD_VALOR = cd_valor_r;
                              mov_val_AC.DS_TITULAR = !String.IsNullOrEmpty(tit) ? tit : " ";
                              mov_val_AC.DT_EMISION = DateTime.Now;
                              mov_val_AC.CD_BANCO = cd_banco;
                              mov_val_AC.CD_BANCO_CUENTA = -1;
                              mov_val_AC.DT_VENCE = vencimiento;
                              mov_val_AC.ID_CAJA = idCaja;
                              mov_val_AC.NO_VALOR = no_valor;
                              mov_val_AC.id_cheque = idCheque;
                                contexto.caja_movim_valores.Add(mov_val_AC);
                                mov_val_AC.movimientos = mov;
                                if (lpac.DatosValor != null)
                                {
                                    var dv = lpac.DatosValor;
                                    switch (mov_val_AC.CD_VALOR)
                                    {
                                        case "CP":
                                            mov_val_AC.CD_BANCO = dv.CodigoBanco;
                                            mov_val_AC.CD_BANCO_CUENTA = dv.CodigoBancoCuenta;
                                            break;
                                        case "EC":
                                            mov_val_AC.CD_VALOR = "CH";
                                            var cCheque = contexto.caja_valores.FirstOrDefault(c => c.id == mov_val_AC.id_cheque);
                                            cCheque.CD_VALOR_ESTADO = "E";
                                            break;
                                        case "BD":
                                            mov_val_AC.CD_BANCO = dv.CodigoBanco;
                                            mov_val_AC.CD_BANCO_CUENTA = dv.CodigoBancoCuenta;
                                            break;

                                    }
                                }

                                contexto.SaveChanges();

                            }
                        }

                    } //fin CODIGO A CUENTA

                    #region Actualizar Estado de la Orden
                    {
                        // Order statuses change only after every payment row is saved. With an
                        // order id, that order is marked applied if still unapplied, and the
                        // document and cheque checks skip it. Without one, they consider every
                        // order.
                        if (idOrden != -1)
                        {
                            var ordenActual = contexto.ordenes.FirstOrDefault(o => o.id == idOrden);
                            // A missing order makes this dereference throw, and the whole payment
                            // is rolled back through the generic fault.
                            if (ordenActual.estado == (short)EOrden.NOAPLICADA)
                            {
                                ordenActual.estado = (short)EOrden.APLICADA;
                                ordenActual.id_usuario_aplicacion = idUsuario;
                                ordenActual.fecha_aplicacion = DateTime.Now;
                                contexto.SaveChanges();
                            }

                            // Si existen comprobantes que no se pagaron completamente, se supone que se creó el proveedor OP, se actualiza el estado de la orden a pagada parcialmente.
                            foreach (var _det in dets)
                            {
                                // Finds links in other orders with the same document type,
                                // document id and line. Each link's importe is then compared with
                                // the balance left after this payment.
                                var cbtes = contexto.ordenes_comprobantes.Where(c => c.tipo_cbte == (short)_det.tipoPago && c.id_cbte == _det.ID_CBTE &&
                                       c.id_orden != idOrden && c.linea_cbte == (short)_det.NO_LINEA).ToList();

                                foreach (var cbte in cbtes)
                                {
                                    // An unapplied order is marked partially paid when its amount
                                    // no longer fits what remains. For an invoice with balance 500
                                    // and 300 paid, 200 remains, so an order holding it for 250
                                    // qualifies. For payment orders and credit notes, the test is
                                    // reversed: the remaining amount must exceed importe.
                                    if ((_det.tipoPago == (int)TNegocio.TIPO_COMPROBANTE.Factura && (_det.VL_SALDO - _det.pagar) < cbte.importe) || (_det.tipoPago == (int)TNegocio.TIPO_COMPROBANTE.Orden_de_Pago && (_det.VL_SALDO - _det.pagar) > cbte.importe)
                                        || (_det.tipoPago == (int)TNegocio.TIPO_COMPROBANTE.Nota_de_Crédito && (_det.VL_SALDO - _det.pagar) > cbte.importe))
                                    {
                                        // Only orders still unapplied change state. Orders already
                                        // applied, paid or rejected are left as they are.
                                        var ordenCbte = contexto.ordenes.FirstOrDefault(o => o.id == cbte.id_orden && o.estado == (short)EOrden.NOAPLICADA);
                                        if (ordenCbte != null)
                                        {
                                            ordenCbte.estado = (short)EOrden.PAGADAPAR;
                                            ordenCbte.id_usuario_aplicacion = idUsuario;
                                            ordenCbte.fecha_aplicacion = DateTime.Now;
                                            contexto.SaveChanges();
                                        }
                                    }
                                }
                            }

                            // Se rechazan las otras órdenes no aplicadas que incluyen el mismo valor
                            foreach (var pago in lineasPago)
                            {
                                // Only "EC" lines reject other orders. Any unapplied order, other
                                // than the current one, that lists the same IdValor in
                                // ordenes_valores is marked rejected.
                                if (pago.CodigoValor == "EC")
                                {
                                    List<ordenes> ordenesEfectivo = contexto.ordenes.Where(orden => (orden.estado == (short)EOrden.NOAPLICADA && orden.id != idOrden && contexto.ordenes_valores.Count(v => v.id_orden == orden.id && v.id_valor == pago.IdValor) > 0)).ToList();

                                    foreach (var orden in ordenesEfectivo)
                                    {
                                        orden.estado = (short)EOrden.RECHAZADA;
                                        orden.id_usuario_aplicacion = idUsuario;
                                        orden.fecha_aplicacion = DateTime.Now;
                                        contexto.SaveChanges();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without a current order, the same partial-payment test runs over
                            // every order that links the document.
                            foreach (var _det in dets)
                            {                                
                                var cbtes = contexto.ordenes_comprobantes.Where(c => c.tipo_cbte == (short)_det.tipoPago && c.id_cbte == _det.ID_CBTE &&
                                       c.linea_cbte == (short)_det.NO_LINEA).ToList();
                                
                                    foreach (var cbte in cbtes)
                                    {
                                        if ((_det.tipoPago == (int)TNegocio.TIPO_COMPROBANTE.Factura && (_det.VL_SALDO - _det.pagar) < cbte.importe) || (_det.tipoPago == (int)TNegocio.TIPO_COMPROBANTE.Orden_de_Pago && (_det.VL_SALDO - _det.pagar) > cbte.importe)
                                            || (_det.tipoPago == (int)TNegocio.TIPO_COMPROBANTE.Nota_de_Crédito && (_det.VL_SALDO - _det.pagar) > cbte.importe))
                                        {
                                            var orden = contexto.ordenes.FirstOrDefault(o => o.id == cbte.id_orden && o.estado == (short)EOrden.NOAPLICADA);
                                            if (orden != null)
                                            {
                                                orden.estado = (short)EOrden.PAGADAPAR;
                                                orden.id_usuario_aplicacion = idUsuario;
                                                orden.fecha_aplicacion = DateTime.Now;
                                                contexto.SaveChanges();
                                            }
                                        }
                                    }
                            }
                            // Se rechazan las órdenes no aplicadas que incluyen el mismo valor
                            foreach (var pago in lineasPago)
                            {
                                if (pago.CodigoValor == "EC")
                                {
                                    // Same rule as above with no order excluded, so every
                                    // unapplied order naming this IdValor is rejected.
                                    List<ordenes> ordenesEfectivo = contexto.ordenes.Where(orden => (orden.estado == (short)EOrden.NOAPLICADA && contexto.ordenes_valores.Count(v => v.id_orden == orden.id && v.id_valor == pago.IdValor) > 0)).ToList();

                                    foreach (var orden in ordenesEfectivo)
                                    {
                                        orden.estado = (short)EOrden.RECHAZADA;
                                        orden.id_usuario_aplicacion = idUsuario;
                                        orden.fecha_aplicacion = DateTime.Now;
                                        contexto.SaveChanges();
                                    }
                                }
                            }
                        }
                    }
                  #endregion
                    // This is the last save before Complete. Once Complete is called, disposing of
                    // the scope commits everything written in this call.
                    contexto.SaveChanges();
                        transaccionPago.Complete();
                        return new Tuple<int, int>(idMov, poA.id);

                    }
                    catch (Exception)
                    {
                        // Any exception here, including a FaultException raised above, is replaced
                        // by this one message. The scope is disposed of without Complete, so
                        // nothing from this call is committed.
                        throw new FaultException("Hubo un error al pagar los comprobantes");
                    }
                }
            }
            finally
            {
                // Disposal runs for every outcome after the context was obtained, including early
                // returns and faults.
                if (contexto != null)
                    contexto.Dispose();
            }
    }
}
