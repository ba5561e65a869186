/*
 * Records a batch of miscellaneous cash movements (collections when tipo is 0, otherwise payments)
 * and changes a movement's description, each inside one ReadCommitted transaction on the context
 * for the given schema. SepararYGuardarMovimientosVarios walks the detalles and lineasPago lists
 * in step. For each entry it writes a movimientos header, a movimientos_detalle line and,
 * depending on the payment line's value code, a caja_movim_valores row. It may also create or
 * update cheques in caja_valores and conciliation rows. Any exception or an unavailable cheque
 * ends the call without Commit, so nothing from the batch is kept.
 */
namespace ServicioDatos.Azure
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Threading;

    using AdministracionGlobal;
    using AdministracionGlobal.Ayudantes;

    using ModeloDatos;
    using ModeloDatos.Tipos;

    using Tipos;

    public partial class Service : IService
    {
        /// <returns>0 si se completó exitosamente, -1 si un valor en cartera no está disponible,
        /// NULL si ocurrió un error durante la operación.</returns>
        public Nullable<int> SepararYGuardarMovimientosVarios(string schema, int tipo, IList<TMovimientoVario> detalles, IList<LineaPago> lineasPago, int idUsuario, int idCaja) 
        {
            // Sets the current thread's culture to invariant, so the "yyyy-MM" periods and the
            // padded ids built below do not depend on the server locale; the setting is not
            // restored and stays on the thread after the call.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // One transaction covers the whole batch. The many SaveChanges calls inside the
                // loop write to the database but stay uncommitted until the Commit at the end;
                // leaving through return -1 or the catch disposes the transaction without Commit.
                using (var dbContextTransaction = context.Database.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    // Any exception in the loop, including an index past the end of lineasPago or
                    // a null lookup result, lands in the catch and yields null.
                    try
                    {
                        // detalles[j] and lineasPago[j] are paired by index, so lineasPago needs
                        // at least as many entries as detalles. An empty detalles list skips the
                        // loop and just commits, returning 0.
                        for (int j = 0; j < detalles.Count; ++j)
                        {
                            var tMovVario = detalles[j];
                            var linea = lineasPago[j];

                            // fecha only feeds the cash period string, a four-digit year, a dash
                            // and a two-digit month; the header's own date fields take separate
                            // DateTime.Now readings.
                            var fecha = DateTime.Now;
                            var periodo = fecha.ToString("yyyy-MM");
                            // One header per detail entry. tipoDoc follows tipo: 0 gives the
                            // collection document type and any other value gives the payment type.
                            // idDoc is fixed at -1 and total is the entry's Importe.
                            var movimiento = new movimientos
                                                 {
                                                     anulado = false, 
                                                     descripcion = tMovVario.Descripcion, 
                                                     fecha = DateTime.Now, 
                                                     fechaAlta = DateTime.Now, 
                                                     idCaja = idCaja, 
                                                     idDoc = -1, 
                                                     idPeriodoCaja = periodo, 
                                                     idUsuario = idUsuario, 
                                                     tipo = tipo, 
                                                     tipoDoc = tipo == 0
                                                                   ? (int)ETipoDocumento.MOVIMIENTOS_VARIOS_COBRO
                                                                   : (int)ETipoDocumento.MOVIMIENTOS_VARIOS_PAGO, 
                                                     total = tMovVario.Importe
                                                 };
                            context.movimientos.Add(movimiento);
                            // The header is saved first because the detail line, the conciliation
                            // and the value rows all read movimiento.id.
                            context.SaveChanges();
                            // The detail line copies the entry's fields and links to the new
                            // header through idMovimiento.
                            var movimientosDetalle = new movimientos_detalle
                                                         {
                                                             aplicacionPago =
                                                                 tMovVario.AplicacionPago, 
                                                             idCbteDetalle = tMovVario.IdCbteDetalle, 
                                                             idConcepto = tMovVario.IdConcepto, 
                                                             idConsorcio =
                                                                 tMovVario.IdConsorcio, 
                                                             idMovimiento = movimiento.id, 
                                                         	idPeriodo = tMovVario.IdConsorcio <= 0
                                                                      ? DateTime.Now.ToString
                                                                          ("yyyy-MM")
                                                                      : this.ObtenerPeriodoActualConsorcio
                                                                          (
                                                                              schema, 
                                                                              tMovVario
                                                                                  .IdConsorcio)
                                                                          .periodo, 
                                                             idProveedor =
                                                                 tMovVario.IdProveedor, 
                                                             idRecibo = tMovVario.IdRecibo, 
                                                             idSubrubro =
                                                                 tMovVario.IdSubrubro, 
                                                             idUnidad = tMovVario.IdUnidad, 
                                                             descripcion =
                                                                 tMovVario.Descripcion, 
                                                             idValor = tMovVario.IdValor, 
                                                             importe = tMovVario.Importe, 
                                                             noLineaDetalle =
                                                                 tMovVario.LineaDetalle, 
                                                             nroLinea = tMovVario.Linea
                                                         };
                            context.movimientos_detalle.Add(
                                movimientosDetalle);

                            // The -2 marker also asks for a conciliation that is already marked
                            // conciliado. Its id_valor is code-bank-number: for cash (EF) the
                            // number is the movement id padded to eight digits, so id 1234 with
                            // bank 000 gives "EF-000-00001234"; for other codes it is the raw
                            // NumeroValor text.
                            if (tMovVario.IdConsorcio == -2)
                            {
                                // si el idConsorcio es -2, es que se debe generar una nueva conciliacion
                                var nuevaConciliacion = new conciliaciones {
                                                                   comentario =
                                                                       "*** No identificado ***", 
                                                                   conciliado = true, 
                                                                   fecha = DateTime.Now, 
                                                                   idMovimiento =
                                                                       movimiento.id, 
                                                                   idPeriodo = DateTime.Now
                                                                                        .ToString
                                                                       ("yyyy-MM"), 
                                                                   nroLinea = tMovVario.Linea, 
                                                                   id_valor = linea.CodigoValor + "-" + linea.CodigoBanco + "-" + (linea.CodigoValor == "EF"
                                                                                  ? movimiento
                                                                                        .id
                                                                                        .ToString
                                                                                        ("00000000")
                                                                                  : linea
                                                                                        .NumeroValor)
                                                               };
                                context.conciliaciones.Add(nuevaConciliacion);
                            }

                            // Saves the detail line and any conciliation before the value row is
                            // built.
                            context.SaveChanges();
                            // This placeholder survives only on the MB path when tipo is not
                            // credit. There the switch below does not fill it and it is never
                            // added to the context.
                            var movimientosDetalleValor = new caja_movim_valores();
                            var codValor = linea.CodigoValor;
                            int nroVal = 0;
                            // A NumeroValor that does not parse leaves nroVal at 0. The value -1
                            // asks for the movement id to be used as the value number instead.
                            int.TryParse(linea.NumeroValor, out nroVal);
                            if (nroVal == -1)
                                nroVal = movimiento.id;
                            // -1 means no bank account. It is replaced by CodigoBancoCuenta when
                            // the line carries value data with a positive account code, and in EC
                            // by the account of the cheque's earlier movement.
                            int idCuenta = -1;
                            if (linea.DatosValor != null && linea.DatosValor.CodigoBancoCuenta > 0)
                                idCuenta =
                                    (int) linea.DatosValor.CodigoBancoCuenta;
                            // The condition reduces to "not MB, or tipo is credit", so an MB line
                            // on a non-credit movement gets no new value row here.
                            if ((codValor != "MB") || (codValor == "MB" && tipo == (int)TipoMovimiento.TipoCredito))
                            {
                                // The value row starts with the box, the movement, the line amount
                                // and account 0. The switch below overwrites the account and fills
                                // the remaining fields per value code.
                                movimientosDetalleValor
                                    = new caja_movim_valores {
                                                                 ID_CAJA =
                                                                     (short)idCaja, 
                                                                 ID_MOVIM =
                                                                     movimiento.id, 
                                                                 VL_IMPORTE =
                                                                     linea.MontoValor, 
                                                                 CD_BANCO_CUENTA = 0
                                                             };
                                // A cheque received in a collection (CH with tipo 0) is not added
                                // here. The CH case adds it itself after setting id_cheque, so the
                                // row is not added twice.
                                if (!(codValor == "CH" && tipo == 0))
                                {
                                    movimientosDetalleValor.movimientos = movimiento;
                                    context.caja_movim_valores.Add(movimientosDetalleValor);
                                }
                                // -1 means no cheque is linked. EC and the CH collection path
                                // replace it with the caja_valores id.
                                movimientosDetalleValor.id_cheque = -1;
                            }

                            // The switch runs only when the line carries value data, or for cash,
                            // which needs none. A code not listed in the switch keeps the row with
                            // just the fields set above.
                            if (linea.DatosValor != null || codValor == "EF")
                            {
                                // This placeholder is replaced in EC by the looked-up cheque and
                                // in CH by a newly registered one.
                                var cajaValores = new caja_valores();
                                switch (codValor)
                                {
                                    // Cash uses bank "000", both dates set to now, and the
                                    // movement id as the value number. The ID_VALOR has the same
                                    // padded form as the conciliation id_valor.
                                    case "EF":
                                        movimientosDetalleValor.CD_BANCO =
                                            "000";
                                        movimientosDetalleValor.CD_VALOR = "EF";
                                        movimientosDetalleValor.DS_TITULAR = "";
                                        movimientosDetalleValor.DT_EMISION
                                            = DateTime.Now;
                                        movimientosDetalleValor.DT_VENCE
                                            = DateTime.Now;
                                        movimientosDetalleValor.ID_VALOR =
                                            "EF-000-" + movimiento.id
                                                                  .ToString("00000000");
                                        movimientosDetalleValor.NO_VALOR
                                            = movimiento.id;
                                        // Persists the row that was added in the block above,
                                        // since EF is never held back there.
                                        context.SaveChanges();
                                        break;
                                    // EC hands over a cheque already in the box, looked up by the
                                    // line's IdCheque.
                                    case "EC":
                                        cajaValores
                                            = context.caja_valores.FirstOrDefault
                                                (
                                                    c => c.id
                                                         ==
                                                         linea
                                                             .IdCheque);
                                        // Only cheques in state P or R can be used. Any other
                                        // state returns -1 and, because Commit is skipped, rolls
                                        // back every row written for the batch so far.
                                        if (cajaValores.CD_VALOR_ESTADO != "P"
                                            &&
                                            cajaValores.CD_VALOR_ESTADO
                                            != "R")
                                            return -1;
                                        // Marks the cheque D so it cannot be handed over again. It
                                        // is saved with the value row below.
                                        cajaValores.CD_VALOR_ESTADO = "D";
                                        // The first earlier value row with the same ID_VALOR
                                        // supplies the bank account, overriding any account from
                                        // the line's value data.
                                        var movValorAnterior
                                            = context.caja_movim_valores
                                                .FirstOrDefault
                                                (c => c.ID_VALOR
                                                      ==
                                                      cajaValores
                                                          .ID_VALOR);
                                        if (movValorAnterior != null)
                                            idCuenta
                                                = (int)
                                                  movValorAnterior.CD_BANCO_CUENTA;
                                        movimientosDetalleValor.CD_BANCO
                                            = cajaValores.CD_BANCO;
                                        movimientosDetalleValor
                                            .CD_BANCO_CUENTA = idCuenta;
                                        movimientosDetalleValor.CD_VALOR
                                            = cajaValores.CD_VALOR;
                                        movimientosDetalleValor.DS_TITULAR
                                            = cajaValores.DS_TITULAR;
                                        movimientosDetalleValor.DT_EMISION
                                            = cajaValores.DT_EMISION;
                                        movimientosDetalleValor.DT_VENCE
                                            = cajaValores.DT_VENCE;
                                        movimientosDetalleValor.ID_CAJA
                                            = (short)idCaja;
                                        movimientosDetalleValor.ID_MOVIM
                                            = movimiento.id;
                                        movimientosDetalleValor.ID_VALOR
                                            = cajaValores.ID_VALOR;
                                        movimientosDetalleValor.NO_VALOR
                                            = cajaValores.NO_VALOR;
                                        // A cheque with no stored amount contributes 0 to the
                                        // value row.
                                        movimientosDetalleValor.VL_IMPORTE
                                            = cajaValores.VL_IMPORTE.GetValueOrDefault();
                                        movimientosDetalleValor.id_cheque
                                            = cajaValores.id;
                                        context.SaveChanges();
                                        break;
                                    // CH is a cheque. On a collection (tipo 0) it is registered or
                                    // refreshed in caja_valores and carries code CH; on any other
                                    // tipo it is only written as an outgoing value with code CP.
                                    case "CH": 
                                        var datosValor = linea.DatosValor;
                                        if (movimiento.tipo == 0) // el movimiento es de cobranza
                                        {
                                            // The cheque key is CH-bank-number. With NumeroValor
                                            // "-1" and movement id 57 it becomes "CH-<bank>-57".
                                            var idValor = "CH-" + datosValor.CodigoBanco + "-" + nroVal;
                                            // When the line's IdCheque matches no stored cheque, a
                                            // new one is created; otherwise the existing one is
                                            // refreshed.
                                            var cheque = context.caja_valores.FirstOrDefault(c => c.id == linea.IdCheque);
                                            if (cheque == null)
                                            {
                                                // The user's code is stored as the cheque's creator.
                                                // It is read from usuarios by idUsuario.
                                                var usuario = context.usuarios.FirstOrDefault(u => u.ID_USUARIO == idUsuario);
                                                // New cheques start in state P with origin MV. The
                                                // holder, due date, number and amount come from the
                                                // payment line.
                                                cajaValores = new caja_valores
                                                    {
                                                        CD_BANCO = datosValor.CodigoBanco, 
                                                        CD_USUARIO_ALTA = usuario.CD_USUARIO, 
                                                        CD_VALOR = "CH",
                                                        CD_VALOR_ESTADO = "P",
                                                        CD_VALOR_ORIGEN = "MV",
                                                        DS_TITULAR = linea.TitularValor,
                                                        DT_ALTA = DateTime.Now, 
                                                        DT_EMISION = DateTime.Now,
                                                        DT_VENCE = linea.VencimientoValor,
                                                        ID_CAJA = (short)idCaja, 
                                                        ID_VALOR = idValor, 
                                                        NO_VALOR = nroVal,
                                                        VL_IMPORTE = linea.MontoValor
                                                    };
                                                context.caja_valores.Add(cajaValores);
                                                // Saves here so that cajaValores.id is filled before
                                                // it is copied into id_cheque.
                                                context.SaveChanges();
                                                movimientosDetalleValor.id_cheque = cajaValores.id;
                                            }
                                            else
                                            {
                                                // A cheque that already exists is set back to state
                                                // P, and its holder and due date are taken from the
                                                // line.
                                                cheque.DS_TITULAR = linea.TitularValor;
                                                cheque.DT_VENCE = linea.VencimientoValor;
                                                cheque.CD_VALOR_ESTADO = "P";
                                                movimientosDetalleValor.id_cheque = cheque.id;
                                            }
                                            // Linking the value row to the header and adding it
                                            // here replaces the add that was skipped above for CH
                                            // collections.
                                            movimientosDetalleValor.movimientos = movimiento;
                                            context.caja_movim_valores.Add(movimientosDetalleValor);
                                        }
 
                                        // These assignments run on both the collection and payment
                                        // paths. For payments they fill the row that was already
                                        // added above.
                                        movimientosDetalleValor.CD_BANCO = datosValor.CodigoBanco;
                                        movimientosDetalleValor.CD_BANCO_CUENTA = idCuenta;
                                        movimientosDetalleValor.CD_VALOR = movimiento.tipo == 0 ? "CH" : "CP";
                                        movimientosDetalleValor.DS_TITULAR = linea.TitularValor;
                                        movimientosDetalleValor.DT_EMISION = DateTime.Now;
                                        movimientosDetalleValor.DT_VENCE = linea.VencimientoValor;
                                        movimientosDetalleValor.ID_CAJA = (short) idCaja;
                                        movimientosDetalleValor.ID_MOVIM = movimiento.id;
                                        // The number part is nroVal when it equals the movement
                                        // id, which is the -1 case, and otherwise the raw
                                        // NumeroValor text. "00123" therefore stays "00123" in
                                        // ID_VALOR while NO_VALOR holds 123.
                                        movimientosDetalleValor.ID_VALOR = (movimiento.tipo == 0 ? "CH" : "CP") + "-"
                                                                           + movimientosDetalleValor.CD_BANCO + "-"
                                                                           + (nroVal == movimiento.id ? nroVal.ToString() : linea.NumeroValor);
                                        movimientosDetalleValor.NO_VALOR = nroVal;
                                        movimientosDetalleValor.VL_IMPORTE = linea.MontoValor;
                                        context.SaveChanges();
                                        break;
                                    // BD is a bank deposit. Its ID_VALOR is BD-bank-number built
                                    // from the parsed nroVal, so bank 011 and number 4500 give
                                    // "BD-011-4500", and an unparsable number gives "BD-011-0".
                                    case "BD":
                                        datosValor = linea.DatosValor;
                                        movimientosDetalleValor.CD_BANCO
                                            = datosValor.CodigoBanco;
                                        movimientosDetalleValor
                                            .CD_BANCO_CUENTA = idCuenta;
                                        movimientosDetalleValor.CD_VALOR
                                            = "BD";
                                        movimientosDetalleValor.DS_TITULAR
                                            = linea.TitularValor;
                                        movimientosDetalleValor.DT_EMISION
                                            = DateTime.Now;
                                        movimientosDetalleValor.DT_VENCE
                                            = DateTime.Now;
                                        movimientosDetalleValor.ID_CAJA
                                            = (short)idCaja;
                                        movimientosDetalleValor.ID_MOVIM
                                            = movimiento.id;
                                        movimientosDetalleValor.NO_VALOR
                                            = nroVal;
                                        movimientosDetalleValor.ID_VALOR
                                            = "BD-" +
                                              movimientosDetalleValor
                                                  .CD_BANCO
                                              + "-"
                                              + movimientosDetalleValor
                                                  .NO_VALOR;
                                        movimientosDetalleValor.VL_IMPORTE
                                            = linea.MontoValor;
                                        context.SaveChanges();
                                        break;
                                    case "MB":
                                        datosValor = linea.DatosValor;
                                        var idmovim = Convert.ToInt32(
                                            datosValor.IdValor.Split('-')[0]);
                                        var lineamovim = Convert.ToInt32(
                                            datosValor.IdValor.Split('-')[1]);
                                        // Only credit movements built a value row for MB above.
                                        // That row copies bank, account, value code, holder,
                                        // number and amount from the first value row of the
                                        // original movement, and its ID_VALOR is rebuilt in BD
                                        // form.
                                        if (tipo == (int)TipoMovimiento.TipoCredito)
                                        {
                                            context.bancos_cuentas.FirstOrDefault(
                                                c => c.CD_BANCO_CUENTA == idCuenta);
                                            var val
                                                = context.caja_movim_valores
                                                    .FirstOrDefault
                                                    (c => c.ID_MOVIM == idmovim);
                                            movimientosDetalleValor.CD_BANCO
                                                = val.CD_BANCO;
                                            movimientosDetalleValor
                                                .CD_BANCO_CUENTA
                                                = val.CD_BANCO_CUENTA;
                                            movimientosDetalleValor.CD_VALOR
                                                = val.CD_VALOR;
                                            movimientosDetalleValor
                                                .DS_TITULAR
                                                = val.DS_TITULAR;
                                            movimientosDetalleValor.DT_EMISION = val.DT_EMISION;
                                            movimientosDetalleValor.DT_VENCE = DateTime.Now;
                                            movimientosDetalleValor.ID_CAJA = (short) idCaja;
                                            movimientosDetalleValor.ID_MOVIM = movimiento.id;
                                            movimientosDetalleValor.NO_VALOR = val.NO_VALOR;
                                            movimientosDetalleValor.ID_VALOR = "BD-" + movimientosDetalleValor.CD_BANCO
                                                                               + "-"
                                                                               + movimientosDetalleValor.NO_VALOR;
                                            movimientosDetalleValor
                                                .VL_IMPORTE = val.VL_IMPORTE;
                                        }

                                        // The original detail line is reassigned to this movement:
                                        // idConsorcio becomes -1 and both idCbteDetalle and
                                        // idRecibo point at the new movement id.
                                        var movOriginal = context.movimientos_detalle.FirstOrDefault(
                                            m => m.idMovimiento == idmovim && m.nroLinea == lineamovim);
                                        movOriginal.idConsorcio = -1;
                                        movOriginal.idCbteDetalle = movimiento.id;
                                        movOriginal.idRecibo = movimiento.id;
                                                // muevo el ingreso al valor en el mov int
                                        var conciliacOriginal
                                            = context.conciliaciones
                                                .FirstOrDefault
                                                (c => c.idMovimiento
                                                      ==
                                                      idmovim);
                                        // When the original movement has no conciliation yet, one
                                        // is created with its period and an empty id_valor. In
                                        // both cases it is then marked conciliado with the current
                                        // date.
                                        if (conciliacOriginal == null)
                                        {
                                            conciliacOriginal
                                                = new conciliaciones
                                                      {
                                                          idMovimiento =
                                                              movOriginal
                                                                  .idMovimiento, 
                                                          idPeriodo =
                                                              movOriginal
                                                                  .idPeriodo, 
                                                          id_valor = ""
                                                      };
                                            context.conciliaciones.Add(
                                                conciliacOriginal);
                                        }
                                        conciliacOriginal.fecha = DateTime.Now;
                                        conciliacOriginal.conciliado = true;
                                        conciliacOriginal.comentario
                                            =
                                            "Conciliado con aplicación en movimientos varios (egreso).";
                                        context.SaveChanges();
                                        // On credit, an extra detail line on the new movement
                                        // offsets the original. Its amount is the negated original
                                        // importe (500 becomes -500), and it uses nroLinea Linea +
                                        // 1 so it follows the entry's own line.
                                        if (tipo == (int)TipoMovimiento.TipoCredito)
                                        {
                                            // si es un movimiento varios de pago, tengo que agregar el egreso en la otra cuenta
                                            var egreso
                                                = new movimientos_detalle
                                                      {
                                                          idMovimiento =
                                                              movimiento.id, 
                                                          idConcepto = ConsorcioConcepto.ConsorcioConceptoCajaMovimientosVarios, 
                                                          anulado = false, 
                                                          aplicacionPago =
                                                              (int)
                                                              EAplicacionPago
                                                                  .INGRESO,
                                                               // no se carga aca porque hay que mirar en que concepto estaba parametrizado
                                                          descripcion =
                                                              "Aplicación de movimiento bancario", 
                                                          idCbteDetalle =
                                                              movOriginal
                                                                  .idMovimiento, 
                                                          idConsorcio =
                                                              tMovVario
                                                                  .IdConsorcio, 
                                                          idPeriodo =
                                                              movimiento
                                                                  .idPeriodoCaja, 
                                                          idProveedor = -1, 
                                                          idRecibo =
                                                              movOriginal
                                                                  .idMovimiento, 
                                                          idSubrubro =
                                                              movOriginal
                                                                  .idSubrubro, 
                                                          idUnidad =
                                                              string.Empty, 
                                                          idValor = -1, 
                                                          importe =
                                                              -movOriginal
                                                                  .importe, 
                                                          noLineaDetalle = 0, 
                                                          nroLinea =
                                                              tMovVario.Linea + 1
                                                      };
                                            context.movimientos_detalle.Add(
                                                egreso);
                                            context.SaveChanges();
                                        }
                                        break;
                                }
                            }
                        }

                        // Saves anything still pending, such as value rows for codes with no
                        // SaveChanges of their own, before making the whole batch permanent.
                        context.SaveChanges();
                        dbContextTransaction.Commit();

                    return 0;
                    }
                    catch
                    {
                        // Returning null hides the exception. The transaction is disposed without
                        // Commit, so none of the batch is kept.
                        return null;
                    }
                }
            }
        }

        public bool ModificarDescripcionMovimiento(string schema, int idMov, string nuevaDescripcion)
        {
            try
            {
                using (var context = Modelo.ObtenerContexto(schema))
                {
                    using (var dbContextTransaction = context.Database.BeginTransaction(IsolationLevel.ReadCommitted))
                    {
                        var movimiento = context.movimientos.SingleOrDefault(m => m.id == idMov);
                        var detalle = context.movimientos_detalle.FirstOrDefault(d => d.idMovimiento == idMov && d.nroLinea == 0);
                        movimiento.descripcion = nuevaDescripcion;
                        detalle.descripcion = nuevaDescripcion;
                        context.SaveChanges();
                        dbContextTransaction.Commit();
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
