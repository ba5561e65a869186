/*
 * Records miscellaneous cash-box movements, voids them, and builds report rows for them, all
 * through a per-call context from Modelo.ObtenerContexto for the given schema.
 * GuardarMovimientosVarios writes a header, then its detail lines, then one value row per payment
 * line, all inside one transaction, and answers with a status code. AnularMovimiento marks one or
 * two movements void and writes a counter movement for each, with copied details and value rows
 * plus an anulaciones record. It also frees detail lines that the MB branch of
 * GuardarMovimientosVarios linked to the voided movement. CargarReporteMovimientos and
 * MovimientosNoIdentificadosPeriodoConsorcio run SQL through CommandHelper and reshape the rows
 * into string-keyed dictionaries.
 */
using EFExtensions;
using ModeloDatos;
using ModeloDatos.Tipos;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Npgsql;
using Npgsql.Schema;
using NLog;
using ServicioDatos.Azure.Code;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Drawing.Imaging;
using System.Linq;
using System.ServiceModel.Activation;
using System.Transactions;
using System.Threading.Tasks;
using System.Dynamic;
using System.Ext;
using Tipos;
using AdministracionGlobal.Ayudantes;
using System.Linq.Expressions;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        /// <summary>
        /// Saves a miscellaneous movement. A tipo of 0 selects the income document type and
        /// description, and any other value selects the payment ones. Returns 0 after Commit, -1
        /// when an EC cheque is not in state P or R, and -2 when a bank account tied to a
        /// consortium is used for details of another consortium. Returns null when any exception is
        /// thrown. On -1, -2 or null the transaction is disposed without Commit, so the rows
        /// already saved inside it are rolled back.
        /// </summary>
        public int? GuardarMovimientosVarios(string schema, int tipo, IList<TMovimientoVario> detalles, IList<LineaPago> lineasPago, int idUsuario, int idCaja)
        {
            // Sets invariant culture on the current thread so the ToString formatting below
            // doesn't follow the server locale; the setting stays on the thread after the method
            // returns.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Every SaveChanges below runs inside this ReadCommitted transaction, so none of
                // the rows are visible to other connections until the Commit at the end.
                using (var transac = contexto.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        //Alta Movimiento (CAJA)
                        var mov = new movimientos
                        {
                            anulado = false,
                            descripcion = detalles.Count == 1
                                ? detalles[0].Descripcion
                                : (tipo == 0 ? MensajesAplicacionMovimientos.GUARDAR_MOVIMIENTOS_VARIOS_INGRESOS_DESCRIPCION : MensajesAplicacionMovimientos.GUARDAR_MOVIMIENTOS_VARIOS_EGRESOS_DESCRIPCION),
                            fecha = DateTime.Now,
                            fechaAlta = DateTime.Now,
                            idCaja = idCaja,
                            idDoc = -1,
                            idPeriodoCaja = DateTime.Now.ToString("yyyy-MM"),
                            idUsuario = idUsuario,
                            tipo = tipo,
                            tipoDoc = (tipo == 0 ? (int)ETipoDocumento.MOVIMIENTOS_VARIOS_COBRO : (int)ETipoDocumento.MOVIMIENTOS_VARIOS_PAGO),
                            total = detalles.Sum(d => d.Importe)
                        };

                        // The header uses the detail's own description when there is exactly one
                        // detail, otherwise a fixed income or payment text. Its total is the sum
                        // of the detail amounts, e.g. 100 and 250.5 give 350.5, and idPeriodoCaja
                        // is the current month as yyyy-MM.
                        contexto.movimientos.Add(mov);
                        // Saved at once so mov.id is generated; every detail, conciliation and
                        // value row below refers to it.
                        contexto.SaveChanges();

                        //Detalles de Movimientos de Caja
                        foreach (var d in detalles)
                        {
                            // idPeriodo is the consortium's current period when IdConsorcio is
                            // above 0, which costs one lookup per such detail; 0 and negative
                            // values such as -1 and -2 take the current month instead.
                            var mde = new movimientos_detalle
                            {
                                aplicacionPago = d.AplicacionPago,
                                idCbteDetalle = d.IdCbteDetalle,
                                idConcepto = d.IdConcepto,
                                idConsorcio = d.IdConsorcio,
                                idMovimiento = mov.id,
                                idPeriodo = (d.IdConsorcio > 0 ? ObtenerPeriodoActualConsorcio(schema, d.IdConsorcio).periodo : DateTime.Now.ToString("yyyy-MM")),
                                idProveedor = d.IdProveedor,
                                idRecibo = d.IdRecibo,
                                idSubrubro = d.IdSubrubro,
                                idUnidad = d.IdUnidad,
                                descripcion = d.Descripcion,
                                idValor = d.IdValor,
                                importe = d.Importe,
                                noLineaDetalle = d.LineaDetalle,
                                nroLinea = d.Linea
                            };

                            // Only added here; it is written by the SaveChanges at the end of this
                            // iteration together with any conciliation.
                            contexto.movimientos_detalle.Add(mde);

                            //Tambien alta conciliacion
                            if (d.IdConsorcio == -2)
                            {
                                // A detail with IdConsorcio -2 gets a conciliation already marked
                                // conciliated. Its id_valor always comes from the first payment
                                // line: code, bank, then mov.id padded to eight digits for EF or
                                // the raw value number otherwise, e.g. EF, bank 000 and mov.id
                                // 1234 give EF-000-00001234. An empty lineasPago makes the index
                                // throw and the method return null.
                                var concil = new conciliaciones
                                {
                                    comentario = "*** No identificado ***",
                                    conciliado = true,
                                    fecha = DateTime.Now,
                                    idMovimiento = mov.id,
                                    idPeriodo = DateTime.Now.ToString("yyyy-MM"),
                                    nroLinea = d.Linea,
                                    id_valor = lineasPago[0].CodigoValor + "-" + lineasPago[0].CodigoBanco + "-" + (lineasPago[0].CodigoValor == "EF" ?
                                        mov.id.ToString("00000000") :
                                        lineasPago[0].NumeroValor)
                                };

                                contexto.conciliaciones.Add(concil);
                            }
                            
                            // Saved once per detail, so an exception on any detail stops the loop
                            // and lands in the catch.
                            contexto.SaveChanges();
                        }

                        //Alta Movimiento(Valores/caja)
                        var valores = new caja_movim_valores();
                        // valores lives across iterations and is replaced only when a new row is
                        // built below. For an MB line on a debit movement no new row is built, and
                        // the MB branch writes nothing into it in that case.
                        foreach (var lp in lineasPago)
                        {
                            var idValorTipo = lp.CodigoValor;
                            var nro = 0;
                            // A non-numeric or empty NumeroValor leaves nro at 0, and leading
                            // zeros are dropped, so "00123" gives 123.
                            int.TryParse(lp.NumeroValor, out nro);
                            // cuenta stays -1 when there is no DatosValor or its account code is
                            // zero or less; it drives the bank-account lookups and CD_BANCO_CUENTA
                            // below.
                            var cuenta = -1;
                            if (lp.DatosValor != null)
                            {
                                if (lp.DatosValor.CodigoBancoCuenta > 0)
                                {
                                    cuenta = (int)lp.DatosValor.CodigoBancoCuenta;
                                }
                            }
                            // Every payment type gets a value row except MB on a debit movement;
                            // for MB on a credit, the MB branch fills the row from the original
                            // movement.
                            if (idValorTipo != "MB" ||
                                (idValorTipo == "MB" && tipo == (int)TipoMovimiento.TipoCredito))
                            {
                                // The new row starts with CD_BANCO_CUENTA 0. The BD, CH/CP and EC
                                // paths overwrite it with cuenta or the earlier row's account, MB
                                // copies the original's, and EF leaves 0.
                                valores = new caja_movim_valores
                                {
                                    ID_CAJA = (short)idCaja,
                                    ID_MOVIM = mov.id,
                                    VL_IMPORTE = lp.MontoValor,
                                    CD_BANCO_CUENTA = 0
                                };
                                // Incoming cheques are not attached here; the CH branch adds the
                                // row once the cheque record, new or existing, is known.
                                if (!(idValorTipo == "CH" && tipo == 0))
                                {
                                    valores.movimientos = mov;
                                    contexto.caja_movim_valores.Add(valores);
                                }
                                // Default id_cheque; only the income CH branch and the EC block
                                // after the switch replace it with a cheque record id.
                                valores.id_cheque = -1;
                            }

                            // The switch runs for lines carrying DatosValor, and for EF even
                            // without it. Other lines without DatosValor keep only the amount row,
                            // which the final SaveChanges writes, except an income cheque, which
                            // was never attached.
                            if (lp.DatosValor != null || idValorTipo == "EF")
                            {
                                // Holds the cheque record for EC; the CH branch assigns a new
                                // object to it only when it creates a cheque.
                                var valor = new caja_valores();
                                switch (idValorTipo)
                                {
                                    case "EF":
                                        // EF fills the already attached row with bank 000 and an
                                        // id such as EF-000-00001234 from mov.id, the same pattern
                                        // as the conciliation id above. It then saves and skips
                                        // the shared block after the switch.
                                        valores.CD_BANCO = "000"; //CODIGO para EFECTIVO en bancos
                                        valores.CD_VALOR = "EF";
                                        valores.DS_TITULAR = "";
                                        valores.DT_EMISION = DateTime.Now;
                                        valores.DT_VENCE = DateTime.Now;
                                        valores.ID_VALOR = "EF-000-" + mov.id.ToString("00000000");
                                        valores.NO_VALOR = mov.id;
                                        contexto.SaveChanges();
                                        continue;
                                    case "EC":
                                        // EC takes an existing cheque by lp.IdCheque; a missing
                                        // cheque makes the next line throw, so the method returns
                                        // null.
                                        valor = contexto.caja_valores.FirstOrDefault(c => c.id == lp.IdCheque);
                                        // Any state other than P or R returns -1 before anything
                                        // is committed; accepted cheques reach the EC block after
                                        // the switch.
                                        if (valor.CD_VALOR_ESTADO != "P" &&
                                            valor.CD_VALOR_ESTADO != "R")
                                        {
                                            //Si no esta en cartera ni rebotado
                                            return -1;
                                        }
                                        break;
                                    // CH on an income movement (tipo 0) creates or updates the
                                    // cheque record and attaches the row that was held back; on
                                    // any other tipo only the bank-account check runs. Both cases
                                    // then reach the CH/CP block after the switch.
                                    case "CH":
                                        var datosValor = lp.DatosValor;
                                        if (mov.tipo == 0)
                                        {
                                            // Built from the bank code and the parsed number, e.g.
                                            // bank 011 with NumeroValor "00123" gives CH-011-123.
                                            var valorId = "CH-" + datosValor.CodigoBanco + "-" + nro.ToString();
                                            // The lookup is by lp.IdCheque, not by valorId; when
                                            // no record has that id, a new cheque is created.
                                            var existe = contexto.caja_valores.FirstOrDefault(c => c.id == lp.IdCheque);
                                            if (existe == null)
                                            {
                                                // Supplies CD_USUARIO for the cheque; a missing user
                                                // throws, so the method returns null.
                                                var usu = contexto.usuarios.FirstOrDefault(u => u.ID_USUARIO == idUsuario);
                                                valor = new caja_valores //Caso de cheque propio ya identificado
                                                {
                                                    CD_BANCO = datosValor.CodigoBanco,
                                                    CD_USUARIO_ALTA = usu.CD_USUARIO,
                                                    CD_VALOR = "CH",
                                                    CD_VALOR_ESTADO = "P",
                                                    CD_VALOR_ORIGEN = "MV",
                                                    DS_TITULAR = lp.TitularValor,
                                                    DT_ALTA = DateTime.Now,
                                                    DT_EMISION = DateTime.Now,
                                                    DT_VENCE = lp.VencimientoValor,
                                                    ID_CAJA = (short)idCaja,
                                                    ID_VALOR = valorId,
                                                    NO_VALOR = nro,
                                                    VL_IMPORTE = lp.MontoValor
                                                };
                                                contexto.caja_valores.Add(valor);
                                                // Saved at once so valor.id exists for id_cheque.
                                                contexto.SaveChanges();

                                                valores.id_cheque = valor.id;
                                            }
                                            else
                                            {
                                                // An existing cheque is put back to state P with the
                                                // line's holder and due date; the change is written
                                                // by the SaveChanges after the switch.
                                                existe.DS_TITULAR = lp.TitularValor;
                                                existe.DT_VENCE = lp.VencimientoValor;
                                                existe.CD_VALOR_ESTADO = "P";
                                                valores.id_cheque = existe.id;
                                            }
                                            // The row held back at the top of the loop is attached
                                            // only here, once id_cheque is known.
                                            valores.movimientos = mov;
                                            contexto.caja_movim_valores.Add(valores);
                                        }
                                        else
                                        {
                                            // For a payment cheque, if the account found by cuenta
                                            // has a consortium (CD_CONSORCIO_ASOCIADO above -1)
                                            // and any detail with a positive IdConsorcio names a
                                            // different one, the method returns -2. E.g. account
                                            // tied to 5 with details 5 and 7 gives -2; details 5
                                            // and -2 pass because only positive ids are compared.
                                            // No account means no check.
                                            var bank = contexto.bancos_cuentas.FirstOrDefault(c => c.CD_BANCO_CUENTA == cuenta);
                                            if (bank != null)
                                            {
                                                if (bank.CD_CONSORCIO_ASOCIADO > -1 && detalles.Count(d => d.IdConsorcio > 0 && d.IdConsorcio != bank.CD_CONSORCIO_ASOCIADO.Value) > 0)
                                                {
                                                    return -2; //CASO CUENTA ASOCIADA
                                                }
                                            }
                                        }
                                        break;
                                    // BD runs the same -2 check as payment cheques, then fills the
                                    // row with cuenta as account. It saves and skips the shared
                                    // block after the switch.
                                    case "BD":
                                        //BANCO DIRECTO
                                        var bancos_cuenta = contexto.bancos_cuentas.FirstOrDefault(c => c.CD_BANCO_CUENTA == cuenta);
                                        if (bancos_cuenta != null)
                                        {
                                            if (bancos_cuenta.CD_CONSORCIO_ASOCIADO > -1 && detalles.Count(d => d.IdConsorcio > 0 && d.IdConsorcio != bancos_cuenta.CD_CONSORCIO_ASOCIADO.Value) > 0)
                                            {
                                                return -2; //CASO CUENTA ASOCIADA
                                            }
                                        }
                                        // DatosValor is non-null here, since only EF enters the
                                        // switch without it.
                                        var datosBancoDirecto = lp.DatosValor;
                                        valores.CD_BANCO = datosBancoDirecto.CodigoBanco;
                                        valores.CD_BANCO_CUENTA = cuenta;
                                        valores.CD_VALOR = "BD";
                                        valores.DS_TITULAR = lp.TitularValor;
                                        valores.DT_EMISION = DateTime.Now;
                                        valores.DT_VENCE = DateTime.Now;
                                        valores.ID_CAJA = (short)idCaja;
                                        valores.ID_MOVIM = mov.id;
                                        valores.NO_VALOR = nro;
                                        // Uses the parsed number, so a non-numeric NumeroValor
                                        // gives BD-<bank>-0.
                                        valores.ID_VALOR = "BD-" + valores.CD_BANCO + "-" + valores.NO_VALOR;
                                        valores.VL_IMPORTE = lp.MontoValor;
                                        contexto.SaveChanges();
                                        continue;
                                    // MB links an existing bank movement whose reference sits in
                                    // DatosValor.IdValor as movement-line, e.g. "812-3" gives
                                    // idmovim 812 and lineamovim 3. Fewer than two parts, or
                                    // non-numeric parts, throw and the method returns null.
                                    case "MB":
                                        var datosMovBancario = lp.DatosValor;
                                        var idmovim = Convert.ToInt32(datosMovBancario.IdValor.Split('-')[0]);
                                        var lineamovim = Convert.ToInt32(datosMovBancario.IdValor.Split('-')[1]);
                                        // Only credits check the account and copy a value row. The
                                        // first caja_movim_valores row of movement idmovim
                                        // supplies bank, account, type, holder, issue date, number
                                        // and amount, while the id is rebuilt with the BD prefix
                                        // whatever the copied CD_VALOR is.
                                        if (tipo == (int)TipoMovimiento.TipoCredito)
                                        {
                                            var bank = contexto.bancos_cuentas.FirstOrDefault(c => c.CD_BANCO_CUENTA == cuenta);
                                            if (bank != null)
                                            {
                                                if (bank.CD_CONSORCIO_ASOCIADO > -1 && detalles.Count(d => d.IdConsorcio > 0 && d.IdConsorcio != bank.CD_CONSORCIO_ASOCIADO.Value) > 0)
                                                {
                                                    return -2; //CASO CUENTA ASOCIADA
                                                }
                                            }

                                            var movValorOriginal = contexto.caja_movim_valores.FirstOrDefault(c => c.ID_MOVIM == idmovim);
                                            valores.CD_BANCO = movValorOriginal.CD_BANCO;
                                            valores.CD_BANCO_CUENTA = movValorOriginal.CD_BANCO_CUENTA;
                                            valores.CD_VALOR = movValorOriginal.CD_VALOR;
                                            valores.DS_TITULAR = movValorOriginal.DS_TITULAR;
                                            valores.DT_EMISION = movValorOriginal.DT_EMISION;
                                            valores.DT_VENCE = DateTime.Now;
                                            valores.ID_CAJA = (short)idCaja;
                                            valores.ID_MOVIM = mov.id;
                                            valores.NO_VALOR = movValorOriginal.NO_VALOR;
                                            valores.ID_VALOR = "BD-" + valores.CD_BANCO + "-" + valores.NO_VALOR.ToString();
                                            valores.VL_IMPORTE = movValorOriginal.VL_IMPORTE;
                                        }

                                        // For credits and debits alike, the original detail line
                                        // moves to consortium -1 and points to the new movement
                                        // through idCbteDetalle and idRecibo. AnularMovimiento
                                        // sets such lines back to -1 and consortium -2 when their
                                        // aplicacionPago is TipoOtrosIngresosVarios.
                                        var movOriginal = contexto.movimientos_detalle.FirstOrDefault(m => m.idMovimiento == idmovim && m.nroLinea == lineamovim);
                                        movOriginal.idConsorcio = -1; //Movimientos varios
                                        movOriginal.idCbteDetalle = mov.id;
                                        movOriginal.idRecibo = mov.id;

                                        // The original movement's conciliation is found by
                                        // movement id alone, taking the first match. When none
                                        // exists, one is created with an empty id_valor; either
                                        // way it is marked conciliated now with the automatic
                                        // message.
                                        var concil = contexto.conciliaciones.FirstOrDefault(c => c.idMovimiento == idmovim);
                                        if (concil == null)
                                        {
                                            concil = new conciliaciones
                                            {
                                                idMovimiento = movOriginal.idMovimiento,
                                                idPeriodo = movOriginal.idPeriodo,
                                                id_valor = ""
                                            };
                                            contexto.conciliaciones.Add(concil);
                                        }
                                        concil.fecha = DateTime.Now;
                                        concil.conciliado = true;
                                        concil.comentario = MensajesAplicacionMovimientosBancarios.CONCILIACION_MOVIMIENTO_AUTOMATICO;

                                        contexto.SaveChanges();

                                        // For credits only, adds a closing line to the new
                                        // movement that offsets the original: importe is negated,
                                        // e.g. 500 gives -500. The line takes the consortium of
                                        // the last detail and the next line number, e.g. last
                                        // Linea 4 gives 5; an empty detalles throws here.
                                        if (tipo == (int)TipoMovimiento.TipoCredito)
                                        {
                                            //Si es un credito hay que agregar una ultima linea para asociar los movimientos
                                            var m = new movimientos_detalle
                                            {
                                                idMovimiento = mov.id,
                                                idConcepto = ConsorcioConcepto.ConsorcioConceptoCajaMovimientosVarios,//Movimientos varios
                                                anulado = false,
                                                aplicacionPago = (int)EAplicacionPago.INGRESO,
                                                descripcion = MensajesAplicacionMovimientosBancarios.APLICACION_MOVIMIENTO_VALOR,
                                                idCbteDetalle = movOriginal.idMovimiento,
                                                idConsorcio = detalles[detalles.Count - 1].IdConsorcio, //Tomar siempre el del ultimo (si no es TESORERIA)
                                                idPeriodo = mov.idPeriodoCaja,
                                                idProveedor = -1,
                                                idRecibo = movOriginal.idMovimiento,
                                                idSubrubro = movOriginal.idSubrubro,
                                                idUnidad = string.Empty,
                                                idValor = -1,
                                                importe = -movOriginal.importe,
                                                noLineaDetalle = 0,
                                                nroLinea = detalles[detalles.Count - 1].Linea + 1

                                            };
                                        
                                            contexto.movimientos_detalle.Add(m);
                                            contexto.SaveChanges();
                                        }
                                        continue;
                                    default:
                                        // Payment types not listed here get no value row beyond
                                        // the one created above, which is saved before the commit.
                                        continue; //Otros medios de pago
                                }
                                // Only EC and CH reach this block, through break. For EC the
                                // cheque goes to state D and the row copies the cheque's bank,
                                // type, holder, dates, id, number and amount, with a null amount
                                // giving 0. The account comes from the first earlier value row
                                // with the same ID_VALOR, otherwise from cuenta.
                                if (idValorTipo == "EC")
                                {
                                    valor.CD_VALOR_ESTADO = "D";
                                    var movValorAnterior = contexto.caja_movim_valores.FirstOrDefault(c => c.ID_VALOR == valor.ID_VALOR);
                                    if (movValorAnterior != null)
                                    {
                                        cuenta = (int)movValorAnterior.CD_BANCO_CUENTA;
                                    }
                                    valores.CD_BANCO = valor.CD_BANCO;
                                    valores.CD_BANCO_CUENTA = cuenta;
                                    valores.CD_VALOR = valor.CD_VALOR;
                                    valores.DS_TITULAR = valor.DS_TITULAR;
                                    valores.DT_EMISION = valor.DT_EMISION;
                                    valores.DT_VENCE = valor.DT_VENCE;
                                    valores.ID_CAJA = (short)idCaja;
                                    valores.ID_MOVIM = mov.id;
                                    valores.ID_VALOR = valor.ID_VALOR;
                                    valores.NO_VALOR = valor.NO_VALOR;
                                    valores.VL_IMPORTE = valor.VL_IMPORTE ?? 0;
                                    valores.id_cheque = valor.id;
                                }
                                else
                                {
                                    // For CH, CD_VALOR is CH on income and CP otherwise. ID_VALOR
                                    // uses the raw NumeroValor, e.g. CP-011-00123, while NO_VALOR
                                    // holds the parsed 123.
                                    valores.CD_BANCO = lp.DatosValor.CodigoBanco;
                                    valores.CD_BANCO_CUENTA = cuenta;
                                    valores.CD_VALOR = mov.tipo == 0 ? "CH" : "CP";
                                    valores.DS_TITULAR = lp.TitularValor;
                                    valores.DT_EMISION = DateTime.Now;
                                    valores.DT_VENCE = lp.VencimientoValor;
                                    valores.ID_CAJA = (short)idCaja;
                                    valores.ID_MOVIM = mov.id;
                                    valores.ID_VALOR = ((mov.tipo == 0 ? "CH" : "CP") + "-" + valores.CD_BANCO + "-" + lp.NumeroValor);
                                    valores.NO_VALOR = nro;
                                    valores.VL_IMPORTE = lp.MontoValor;
                                }
                                
                                // Writes the value row and, for EC and CH, the cheque changes made
                                // above.
                                contexto.SaveChanges();
                            }
                        }
                        
                        // Catches rows that had no save of their own, such as value rows for
                        // payment lines without DatosValor.
                        contexto.SaveChanges();
                        transac.Commit();
                        return 0;
                    }
                    catch
                    {
                        // Any exception, including those from missing lookups above, gives null;
                        // the transaction is disposed uncommitted.
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Voids idMov1, and idMov2 too unless it is -1, in one transaction. Returns an empty
        /// string on success, PuedeSerAnulado's message when a check fails, a fixed text when
        /// either movement is already void, or a generic error text on any exception. Each voided
        /// movement gets a counter movement with credit and debit swapped.
        /// </summary>
        public string AnularMovimiento(string schema, int idMov1, int idMov2, int idUsuario)
        {
            //Primero chequear errores
            var msg1 = PuedeSerAnulado(schema, idMov1);
            // Checks run before any context or transaction exists; idMov2 is checked only after
            // idMov1 passes.
            if (!string.IsNullOrEmpty(msg1))
            {
                return msg1;
            }

            if (idMov2 != -1)
            {
                var msg2 = PuedeSerAnulado(schema, idMov2);
                if (!string.IsNullOrEmpty(msg2))
                {
                    return msg2;
                }
            }

            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Opened explicitly before the transaction so a single connection serves every
                // query and save inside it.
                contexto.Database.Connection.Open();
                using (var transac = contexto.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // Loads the movements in id order; with idMov2 at -1 the second condition
                        // is false and only idMov1 can match, and a missing id just yields fewer
                        // rows.
                        var movs = contexto.movimientos.Where(m => m.id == idMov1 || (idMov2 != -1 ? m.id == idMov2 : false)).OrderBy(m => m.id).ToList();
                        // Returns before any change, so when one of the two is already void,
                        // neither is voided.
                        if (movs.Any(m => m.anulado))
                        {
                            return "El movimiento ya se encuentra anulado";
                        }

                        foreach (var mov in movs)
                        {
                            // The counter movement maps credit to debit and any other tipo to
                            // credit, negates tipoDoc, keeps total and idDoc, and takes the
                            // current month as period.
                            mov.anulado = true;
                            var movi = new movimientos
                            {
                                anulado = false,
                                descripcion = mov.tipo == (int)TipoMovimiento.TipoCredito ? "Ingreso por anulacion." : MensajesAplicacionMovimientosAnulacion.ANULAR_MOVIMIENTOS_EXISTENTE_EGRESO,
                                fecha = DateTime.Now,
                                fechaAlta = DateTime.Now,
                                idCaja = mov.idCaja,
                                idDoc = mov.idDoc,
                                idPeriodoCaja = DateTime.Now.ToString("yyyy-MM"),
                                idUsuario = idUsuario,
                                tipo = mov.tipo == (int)TipoMovimiento.TipoCredito ? (int)TipoMovimiento.TipoDebito : (int)TipoMovimiento.TipoCredito,
                                tipoDoc = (-mov.tipoDoc),
                                total = mov.total

                            };

                            contexto.movimientos.Add(movi);
                            // Saved at once so movi.id exists for the copied lines.
                            contexto.SaveChanges();

                            //Detalles de Movimientos de Caja (inverso)
                            foreach (var d in contexto.movimientos_detalle.Where(m => m.idMovimiento == mov.id).OrderBy(m => m.nroLinea).ToList())
                            {
                                // Each detail line is marked void and copied to the counter
                                // movement in nroLinea order, with aplicacionPago negated and
                                // importe copied unchanged.
                                d.anulado = true;
                                var mde = new movimientos_detalle
                                {
                                    anulado = false,
                                    aplicacionPago = -d.aplicacionPago,
                                    idCbteDetalle = d.idCbteDetalle,
                                    idConcepto = d.idConcepto,
                                    idConsorcio = d.idConsorcio,
                                    idMovimiento = movi.id,
                                    idPeriodo = d.idPeriodo,
                                    idProveedor = d.idProveedor,
                                    idRecibo = d.idRecibo,
                                    idSubrubro = d.idSubrubro,
                                    idUnidad = d.idUnidad,
                                    idValor = d.idValor,
                                    importe = d.importe,
                                    noLineaDetalle = d.noLineaDetalle,
                                    nroLinea = d.nroLinea
                                };

                                contexto.movimientos_detalle.Add(mde);
                            }
                            contexto.SaveChanges();

                            //Si eran referidos a movimientos de valor
                            foreach (var dd in contexto.movimientos_detalle.Where(d => d.aplicacionPago == TipoAplicacion.TipoOtrosIngresosVarios && d.idCbteDetalle == mov.id && d.idRecibo == mov.id).ToList())
                            {
                                // Frees lines elsewhere whose aplicacionPago is
                                // TipoOtrosIngresosVarios and whose idCbteDetalle and idRecibo
                                // both equal this movement. Their links go to -1 and their
                                // consortium to -2, the value GuardarMovimientosVarios gives a "No
                                // identificado" conciliation.
                                dd.idCbteDetalle = -1;
                                dd.idRecibo = -1;
                                dd.idConsorcio = -2; //SIN ASIGNAR!!!
                            }

                            //Valores caja (inverso), solo caso CHEQUE
                            foreach (var cajaVal in contexto.caja_movim_valores.Where(c => c.ID_MOVIM == mov.id).ToList())
                            {
                                // Every value row is copied to the counter movement; CH rows also
                                // flip their cheque. State P or R becomes A and any other state
                                // becomes P, so a cheque in state D, as the EC path sets, goes
                                // back to P.
                                if (cajaVal.CD_VALOR == "CH")
                                {
                                    //Anulo el cheque y pasa a estado P
                                    var chq = contexto.caja_valores.FirstOrDefault(v => v.id == cajaVal.id_cheque);
                                    if (chq != null)
                                    {
                                        if (chq.CD_VALOR_ESTADO == "P" || chq.CD_VALOR_ESTADO == "R")
                                        {
                                            chq.CD_VALOR_ESTADO = "A";
                                        }
                                        else
                                        {
                                            chq.CD_VALOR_ESTADO = "P";
                                        }
                                        // Writes the cheque state at once; the copied rows are
                                        // written by the save after the anulaciones row.
                                        contexto.SaveChanges();
                                    }
                                }
                                var movv = new caja_movim_valores
                                {
                                    CD_BANCO = cajaVal.CD_BANCO,
                                    CD_BANCO_CUENTA = cajaVal.CD_BANCO_CUENTA,
                                    CD_VALOR = cajaVal.CD_VALOR,
                                    DS_TITULAR = cajaVal.DS_TITULAR,
                                    DT_EMISION = cajaVal.DT_EMISION,
                                    DT_VENCE = cajaVal.DT_VENCE,
                                    ID_CAJA = cajaVal.ID_CAJA,
                                    ID_MOVIM = movi.id,
                                    ID_VALOR = cajaVal.ID_VALOR,
                                    NO_VALOR = cajaVal.NO_VALOR,
                                    VL_IMPORTE = cajaVal.VL_IMPORTE,
                                    id_cheque = cajaVal.id_cheque
                                };
                                contexto.caja_movim_valores.Add(movv);
                            }

                            // tipoDoc / 100 is integer division, e.g. 215 gives 2. Only when that
                            // equals TipoCredito is the income/payment void text with the id used;
                            // otherwise the between-accounts text is used.
                            var descripcion = (mov.tipoDoc / 100 == (int)TipoMovimiento.TipoCredito ?
                                                MensajesAplicacionMovimientosAnulacion.ANULAR_MOVIMIENTO_INGRESO_EGRESO + mov.id.ToString() :
                                                "Anulacion de movimiento entre cuentas - " + mov.id.ToString());


                            // One record per voided movement, pairing the voided id with its
                            // counter movement through idContra, with the fixed tipo 10.
                            var anulacion = new anulaciones
                            {
                                descripcion = descripcion,
                                fecha = DateTime.Now,
                                idAnulado = mov.id,
                                idUsuario = idUsuario,
                                tipo = 10,
                                idContra = movi.id
                            };

                            contexto.anulaciones.Add(anulacion);
                            // Writes the freed links, copied value rows and the anulaciones row
                            // for this movement.
                            contexto.SaveChanges();
                        }
                        // Commits only after both movements are processed, so either both voids
                        // stay or neither does.
                        transac.Commit();
                        return "";
                    }
                    catch
                    {
                        // The transaction is disposed without Commit, so none of the changes made
                        // above remain.
                        return "Hubo un error al anular.";
                    }
                }
            }
        }

        /// <summary>
        /// Builds report rows per requested movement, keyed by the id as text. It collects related
        /// movement ids, runs three queries (details, headers, and headers with values and
        /// consortia), and adds header columns that the value rows lack as extra rows. It then
        /// picks, for each id, the rows that belong to it. A non-empty idValor adds the movements
        /// using that value id and is passed as a query filter.
        /// </summary>
        public async Task<Dictionary<string, IList<IDictionary<string, object>>>> CargarReporteMovimientos(string schema, int[] ids, string idValor)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            //setear los meses del periodo
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Starts as a copy of ids and can end up holding repeats; it is joined with commas
                // for the queries as is, e.g. 12, 40, 12 gives "12,40,12".
                List<int> idsMovs2 = ids.ToList();
                //movimientos varios o aplicados a otros conceptos (todos en caja con otro concepto != de ccc, etc, etc)
                if (string.IsNullOrEmpty(idValor) || (idValor != null && !idValor.Contains(MensajesAplicacionValores.CAJA_VALORES_ID_FILTRO_MOVIMIENTO_BANCARIO)))
                {
                    // Runs when idValor is empty or lacks the bank-movement filter text. For
                    // movements in ids it adds idCbteDetalle of non-TipoOtrosIngresosVarios lines
                    // that point to their own movement: through idCbteDetalle under the
                    // miscellaneous concept, or through idRecibo under any other concept.
                    idsMovs2.AddRange(contexto.movimientos_detalle.Where(d =>
                        (d.idCbteDetalle != -1 && d.idCbteDetalle == d.idMovimiento &&
                            d.idMovimiento != -1 && ids.Contains(d.idMovimiento) &&
                            d.aplicacionPago != TipoAplicacion.TipoOtrosIngresosVarios &&
                            d.idConcepto == ConsorcioConcepto.ConsorcioConceptoCajaMovimientosVarios)
                        ||
                        (d.idRecibo != -1 && d.idRecibo == d.idMovimiento &&
                        d.idMovimiento != -1 && ids.Contains(d.idMovimiento) &&
                        d.aplicacionPago != TipoAplicacion.TipoOtrosIngresosVarios &&
                        d.idConcepto != ConsorcioConcepto.ConsorcioConceptoCajaMovimientosVarios)).Select(d => d.idCbteDetalle).ToList());
                    
                    // Only with no idValor at all, adds the movements in ids that have value rows;
                    // these ids are already in the list.
                    if (string.IsNullOrEmpty(idValor))
                    {
                        //Agregar movimientos de valores.
                        //Tomar los id_movim de caja_movim_valores que tienen estos ids (sino estan en la condicion anterior)
                        idsMovs2.AddRange(contexto.caja_movim_valores.Where(c => ids.Contains(c.ID_MOVIM)).Select(m => m.ID_MOVIM).ToList());
                    }
                }
                var idValorFiltro = "";
                // A non-empty idValor adds every movement with a value row of exactly that
                // ID_VALOR and becomes the identifier parameter; otherwise the parameter is an
                // empty string.
                if (!string.IsNullOrEmpty(idValor))
                {
                    //Caso extra para movimientos de conciliacion
                    idsMovs2.AddRange(contexto.caja_movim_valores.Where(c => c.ID_VALOR == idValor).Select(m => m.ID_MOVIM).ToList());
                    idValorFiltro = idValor;
                }
                // The current period comes from GetStringPeriodo, read by blocking on Result, and
                // a one-digit month is padded, e.g. month 7 becomes 07. init is then used both as
                // the detail query parameter and in the per-id filtering below.
                var span = this.GetStringPeriodo(schema).Result.Split('-');
                var init = span[0] + "-" + (span[1].Length == 1 ? "0" + span[1] : span[1]);
                var pdet = new NpgsqlParameter(NombresPropiedades.Mensajes.PARAMETRO_PERIODO_DETALLE, init);
                var identif = new NpgsqlParameter(NombresPropiedades.Mensajes.PARAMETRO_IDENTIFICADOR, idValorFiltro);
                var param = new NpgsqlParameter(NombresPropiedades.Mensajes.PARAMETRO_IDMOVIMIENTO, string.Join<int>(",", idsMovs2));
                // One command runs all three queries, with its parameters removed and replaced
                // between them.
                var cch = new CommandHelper(schema, TipoBase.Consorcio);
                using (var cmd = cch.GetCommand())
                {
                    await cmd.Connection.OpenAsync();

                    cmd.CommandText = QueryConstants.ObtenerMovimientosDetalle;
                    cmd.Parameters.Add(pdet);
                    cmd.Parameters.Add(identif);
                    cmd.Parameters.Add(param);
                    // Created with RequiresNew before the first query and disposed after the
                    // third.
                    var trans = CreateTransaction(TransactionScopeOption.RequiresNew);
                    var resultMovimientos = await cmd.ExecuteReaderAsync();
                    // result holds the detail rows; its ID_MOVIMIENTO_DETALLE values become the
                    // third query's parameter.
                    var result = await contexto.Database.Connection.QueryAsync(resultMovimientos);
                    //para cada movimiento anterior..ver si tiene movimientos de los seleccionados en valores (cajamovimvalores =>idvalor concil => 
                    cmd.Parameters.Remove(pdet);
                    cmd.Parameters.Remove(identif);
                    cmd.Parameters.Remove(param);
                    // The header query gets only the year part span[0] as period, not the padded
                    // init.
                    var pdet2 = new NpgsqlParameter(NombresPropiedades.Mensajes.PARAMETRO_PERIODO_DETALLE, span[0]);
                    var identif2 = new NpgsqlParameter(NombresPropiedades.Mensajes.PARAMETRO_IDENTIFICADOR, idValorFiltro);
                    var param2 = new NpgsqlParameter(NombresPropiedades.Mensajes.PARAMETRO_IDMOVIMIENTO, string.Join<int>(",", idsMovs2));
                    cmd.Parameters.Add(pdet2);
                    cmd.Parameters.Add(identif2);
                    cmd.Parameters.Add(param2);
                    cmd.CommandText = QueryConstants.ObtenerMovimientosEncabezado;
                    var resultCabecera = await cmd.ExecuteReaderAsync();
                    var resultrr = await contexto.Database.Connection.QueryAsync(resultCabecera);

                    cmd.CommandText = QueryConstants.ObtenerMovimientosEncabezadoYValoresYConsorcios;
                    // The third query is filtered by the movements found in the detail rows, not
                    // by idsMovs2.
                    var pertvcons = new NpgsqlParameter(NombresPropiedades.Mensajes.PARAMETRO_IDMOVIMIENTO, string.Join<int>(",", result.Select(m => m.Field<int>(NombresPropiedades.Propiedades.ID_MOVIMIENTO_DETALLE))));
                    cmd.Parameters.Add(pertvcons);
                    cmd.Parameters.Remove(pdet2);
                    cmd.Parameters.Remove(identif2);
                    cmd.Parameters.Remove(param2);
                    var resultVC = await cmd.ExecuteReaderAsync();
                    var resultvc = await contexto.Database.Connection.QueryAsync(resultVC);
                    trans.Dispose();

                    //Movimientos detalle y encabezados (sin valores)
                    var resDecCab1 = resultrr.Cast<dynamic>().ToDynamic().GroupBy(m => int.Parse(m.move));

                    //Movimientos con consorcio/valor
                    var resDecCab2 = resultvc.Cast<dynamic>().ToDynamic();

                    // data first gets one object per value/consortium row. NO_LINEA is stored as a
                    // string because the later matches compare it with as string against text such
                    // as "1", and any other type would never match. TryAdd gives ORDEN an empty
                    // string once per row.
                    var data = new List<IDictionary<string, object>>();
                    foreach (var row2 in resDecCab2)
                    {
                        var dd = new ExpandoObject();
                        foreach (var r in row2)
                        {
                            if (r.Key == NombresPropiedades.Propiedades.NO_LINEA) //Importante
                            {
                                dd.TryAdd(r.Key, r.Value.ToString());
                            }
                            else
                            {
                                dd.TryAdd(r.Key, r.Value);
                            }

                            ((IDictionary<string, object>)dd).TryAdd(NombresPropiedades.Propiedades.ORDEN,
                                string.Empty);
                        }
                        data.Add(dd);
                    }

                    //+ borrar los valores de la cabecera (no los necesito, para nada) --> cuando hago la comparacion, mantengo los valores de sesion...
                    foreach (var rowGb in resDecCab1)
                    {
                        foreach (var r in rowGb)
                        {
                            foreach (var kvp in r.Tuple)
                            {
                                // Null movement or line values count as 0 in this match.
                                if (!data.Any(d => int.Parse((d[NombresPropiedades.Propiedades.ID_MOVIMIENTO_DETALLE] == null ? "0" : d[NombresPropiedades.Propiedades.ID_MOVIMIENTO_DETALLE].ToString())) == r.move && int.Parse((d[NombresPropiedades.Propiedades.NO_LINEA] == null ? "0" : d[NombresPropiedades.Propiedades.NO_LINEA].ToString())) == r.line &&
                                    d[kvp.Key] != null))
                                {

                                    var dd = new ExpandoObject();
                                    dd.TryAdd(NombresPropiedades.Propiedades.ID_MOVIMIENTO_DETALLE, r.move.ToString());
                                    dd.TryAdd(NombresPropiedades.Propiedades.NO_LINEA, r.line.ToString());
                                    dd.TryAdd(kvp.Key, kvp.Value);
                                    if (r.move.ToString() == NombresPropiedades.Propiedades.CONCEPTO_DADO_DE_BAJA ||
                                        r.line.ToString() == NombresPropiedades.Propiedades.CONCEPTO_DADO_DE_BAJA) continue;
                                    data.Add(dd); //Edge cases...
                                }
                            }
                        }
                    }

                    // Keys are the requested ids as text; a value repeated in ids makes Add throw.
                    var rtn = new Dictionary<string, IList<IDictionary<string, object>>>();

                    for (var i = 0; i < ids.Length; i++)
                    {
                        // With no data row for this id, looks for bank-movement value rows under
                        // the other-income concept whose NO_VALOR equals the id.
                        if (!data.Any(m => int.Parse(m[NombresPropiedades.Propiedades.ID_MOVIMIENTO_DETALLE].ToString()) == ids[i]))
                        {
                            //Caso particular, si era un movimiento de valor, se cambia el ID por el movimiento real de caja!
                            var datax = data.Where(d => d[NombresPropiedades.Propiedades.CODIGO_VALOR_ID].ToString() == MensajesAplicacionCaja.CAJA_VALORES_MOVIMIENTO_BANCARIO_TIPO && d["Movimiento"].ToString() == NombresPropiedades.Propiedades.CONCEPTO_OTROS_INGRESOS_VARIOS && int.Parse(d[NombresPropiedades.Propiedades.NO_VALOR].ToString()) == ids[i]).ToList();
                            // When found, the first match's ID_VALOR and NO_VALOR select
                            // value/consortium rows. The id then gets the detail rows and data
                            // rows sharing the first selected row's MOVIMIENTO, PERIODO and
                            // NO_LINEA, with the byte line turned into text to match data's string
                            // lines.
                            if (datax.Any())
                            {
                                //tomar los id del datax y donde, en los encabezados, les corresponda..
                                var idValorMov = datax[0][NombresPropiedades.Propiedades.ID_VALOR].ToString();
                                var nroValorMov = int.Parse(datax[0][NombresPropiedades.Propiedades.NO_VALOR].ToString());
                                var items1 = resultvc.Where(r => r.Field<int>(NombresPropiedades.Propiedades.ID_MOVIMIENTO_DETALLE) == nroValorMov && r.Field<string>(NombresPropiedades.Propiedades.ID_VALOR) == idValorMov).ToList();
                                if (items1.Any())
                                {
                                    rtn.Add(ids[i].ToString(), result.Where(r => r.Field<string>(NombresPropiedades.Propiedades.MOVIMIENTO) == items1[0].Field<string>(NombresPropiedades.Propiedades.MOVIMIENTO) && r.Field<string>(NombresPropiedades.Propiedades.PERIODO) == items1[0].Field<string>(NombresPropiedades.Propiedades.PERIODO) && r.Field<byte>(NombresPropiedades.Propiedades.NO_LINEA) == items1[0].Field<byte>(NombresPropiedades.Propiedades.NO_LINEA)).Concat(data.Where(r => r[NombresPropiedades.Propiedades.MOVIMIENTO].ToString() == items1[0].Field<string>(NombresPropiedades.Propiedades.MOVIMIENTO) && r[NombresPropiedades.Propiedades.PERIODO].ToString() == items1[0].Field<string>(NombresPropiedades.Propiedades.PERIODO) && r[NombresPropiedades.Propiedades.NO_LINEA] as string == items1[0].Field<byte>(NombresPropiedades.Propiedades.NO_LINEA).ToString(""))).ToList<IDictionary<string, object>>());
                                }
                                else
                                {
                                    rtn.Add(ids[i].ToString(), result.Where(r => r.Field<string>(NombresPropiedades.Propiedades.MOVIMIENTO) == ids[i].ToString() && r.Field<string>(NombresPropiedades.Propiedades.PERIODO) == init && r.Field<byte>(NombresPropiedades.Propiedades.NO_LINEA) == 1).Concat(data.Where(r => r[NombresPropiedades.Propiedades.MOVIMIENTO].ToString() == ids[i].ToString() && r[NombresPropiedades.Propiedades.PERIODO].ToString() == init && r[NombresPropiedades.Propiedades.NO_LINEA] as string == "1")).ToList<IDictionary<string, object>>());
                                }
                            }
                            else
                            {
                                // Same line-1 fallback when no bank-movement value row refers to
                                // the id.
                                rtn.Add(ids[i].ToString(), result.Where(r => r.Field<string>(NombresPropiedades.Propiedades.MOVIMIENTO) == ids[i].ToString() && r.Field<string>(NombresPropiedades.Propiedades.PERIODO) == init && r.Field<byte>(NombresPropiedades.Propiedades.NO_LINEA) == 1).Concat(data.Where(r => r[NombresPropiedades.Propiedades.MOVIMIENTO].ToString() == ids[i].ToString() && r[NombresPropiedades.Propiedades.PERIODO].ToString() == init && r[NombresPropiedades.Propiedades.NO_LINEA] as string == "1")).ToList<IDictionary<string, object>>());
                            }
                        }
                        else
                        {
                            // Data rows of the id come first, then detail rows of the id in period
                            // init.
                            var items =
                                    data.Where(
                                        m => int.Parse(m[NombresPropiedades.Propiedades.ID_MOVIMIENTO_DETALLE].ToString()) == ids[i])
                                        .ToList<IDictionary<string, object>>();
                            foreach (var row in result.Where(r =>
                                r.Field<string>(NombresPropiedades.Propiedades.MOVIMIENTO) == ids[i].ToString() &&
                                r.Field<string>(NombresPropiedades.Propiedades.PERIODO) == init))
                            {
                                items.Add(row);
                            }

                            // Grouping by movement and line, e.g. key "12_1", keeps the first of
                            // each group, so a data row wins over a detail row for the same line.
                            rtn.Add(ids[i].ToString(), items.GroupBy(x => string.Concat(x[NombresPropiedades.Propiedades.MOVIMIENTO].ToString(), "_", x[NombresPropiedades.Propiedades.NO_LINEA])).Select(g => g.First()).ToList());
                        }
                    }
                    return rtn;
                }
            }
        }
        
        /// <summary>
        /// Lists the rows of the unidentified-movements query for one month. idPeriodo must hold
        /// year and month separated by '-', and non-numeric parts throw.
        /// </summary>
        public async Task<IList<IDictionary<string, object>>> MovimientosNoIdentificadosPeriodoConsorcio(string schema, int idConsorcio, string idPeriodo)
        {
            //setear los meses del periodo
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var span = this.GetStringPeriodo(schema).Result.Split('-');
                // The bounds are the first and last day of that month, the last from DaysInMonth
                // padded to two digits, e.g. month 04 gives days 01 and 30 and month 02 gives 28
                // or 29 by year. The month text is used as given, so "4" yields a bound ending in
                // -4-01.
                var ini = idPeriodo.Split('-')[0] + "-" + idPeriodo.Split('-')[1] + "-01";
                var fin = idPeriodo.Split('-')[0] + "-" + idPeriodo.Split('-')[1] + "-" + DateTime.DaysInMonth(int.Parse(idPeriodo.Split('-')[0]), int.Parse(idPeriodo.Split('-')[1])).ToString("00");
                var parini = new NpgsqlParameter(NombresPropiedades.Mensajes.PARAMETRO_PERIODO_INICIO, ini);
                var parfin = new NpgsqlParameter(NombresPropiedades.Mensajes.PARAMETRO_PERIODO_FIN, fin);
                var cch = new CommandHelper(schema, TipoBase.Consorcio);
                using (var cmd = cch.GetCommand())
                {
                    await cmd.Connection.OpenAsync();

                    cmd.CommandText = QueryConstants.ObtenerMovimientosNoIdentificadosPeriodoConsorcio;
                    cmd.Parameters.Add(parini);
                    cmd.Parameters.Add(parfin);

                    var resultEncabezado = await cmd.ExecuteReaderAsync();
                    // result holds the query rows, which are reshaped below.
                    var result = await contexto.Database.Connection.QueryAsync(resultEncabezado);
                    
                    var resDecCab2 = result.Cast<dynamic>().ToDynamic();

                    var data = new List<IDictionary<string, object>>();
                    foreach (var row2 in resDecCab2)
                    {
                        // Each row becomes one object holding all of its column values.
                        var dd = new ExpandoObject();
                        // TryAdd keeps the first value when a column name repeats within a row.
                        foreach (var r in row2)
                        {
                            ((IDictionary<string, object>)dd).TryAdd(r.Key, r.Value);
                        }
                        data.Add(dd);
                    }
                    
                    var rtn = new List<IDictionary<string, object>>();
                    // The caller gets a new list holding the same row objects as data.
                    rtn.AddRange(data);
                    
                    return rtn;
                }
            }
        }
    }
}
