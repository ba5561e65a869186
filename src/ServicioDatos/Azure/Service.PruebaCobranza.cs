/*
 * Records a collection payment against a list of cbtes inside one ReadCommitted transaction, and
 * returns the ids of the receipts it created, or null after a rollback. When totalPago is nonzero
 * or PagoCompensado is set, it creates one movement and applies each entry's amount to pay. A new
 * receipt starts whenever the unit changes. Each amount is split into principal, interest and
 * on-account parts, written as movimientos_detalle and unidades_recibos lines, and the stored
 * balances are lowered. Each payment line then becomes a value record. Otherwise the whole
 * cash-plus-values amount becomes a single on-account receipt. Both paths share one context and
 * transaction, handle payment lines the same way, and commit all their writes together at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Data;
using System.Data.Entity;
using ModeloDatos;
using AdministracionGlobal;
using ServicioDatos.Azure.Code;
using System.Diagnostics;
using System.Threading;
using System.Globalization;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        /// <summary>
        /// Returns the receipt ids as comma-separated text in creation order, for example "501" for
        /// one unit or "501,502" when the entries span two units; it returns null when any step
        /// throws. Each entry with a nonzero aPagar has that value set to zero once it is applied,
        /// so the caller's list shows which entries were processed. schema selects the context,
        /// consorcio selects the open period, and idUsuario selects the user code written on the
        /// new records.
        /// </summary>
        public string PruebaCobranza(string schema, IList<TUnidadesCbtesParaCobranzas> cbtes,
                                                       IList<AdministracionGlobal.Ayudantes.LineaPago> lineasPago,
                                                       decimal totalValores, decimal totalEfectivo, decimal totalPago,
                                                       bool PagoCompensado, decimal totalACuenta, int idUsuario,
                                                       int idCaja, int consorcio, string unidad, DateTime? fecha)
        {
            int consorcioId = consorcio;
            int usuarioId = idUsuario;
            // Starts empty; the first branch fills it once the first receipt is saved, and the
            // catch replaces it with null.
            string result = "";

            // sw measures the whole run and sw2 is restarted for each cbte entry; both only feed
            // the timing lines accumulated in traza.
            Stopwatch sw = Stopwatch.StartNew();
            Stopwatch sw2 = Stopwatch.StartNew();

            string traza = "";


            // Sets the invariant culture on the current thread before any formatting or parsing.
            // This keeps the yyyy-MM period text, the "00" month padding and the Convert.ToInt32
            // calls on period and MB identifiers independent of the server's regional settings.
            // The setting is not restored, so it stays on the thread after the method returns.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // The context is created for the given schema and disposed when the method leaves,
            // including on the early return from the catch.
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                // A missing date, or one that is today or later, is replaced by the current date
                // and time; only past dates are kept as given. A date of yesterday stays as it is,
                // while today at midnight becomes the current instant. The result is used as the
                // receipt date.
                if (!fecha.HasValue || fecha.Value.Date >= DateTime.Today)
                {
                    fecha = DateTime.Now;
                }
                // Opening the connection explicitly keeps it open across the transaction and all
                // the intermediate SaveChanges calls, so every insert and update runs on the same
                // connection inside tran.
                contexto.Database.Connection.Open();

                /* TRANSACCIÓN CON MÉTODO APLICACIÓN */
                using (var tran = contexto.Database.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    // Any exception inside this block lands in the catch, which rolls back
                    // everything and returns null. That includes the exceptions thrown on purpose
                    // when a stored balance does not match the caller's.
                    try
                    {
                        // Collects the movement detail lines of the first branch; they are added
                        // to the context in one call at the end. Every detail created there takes
                        // nroLinea from noLineaDetalle++ and is appended at once, so a detail's
                        // nroLinea always equals its index in this list. The code relies on that
                        // when it adjusts amounts through detalles[mdetalle.nroLinea] and
                        // detalles[noLineaDetalleResult].
                        var detalles = new List<movimientos_detalle>();

                        // The open period of the consorcio supplies the period written on details
                        // and receipt lines, and the interest percentage. If no period is marked
                        // enCurso this is null, and the first access to periodoActual.periodo
                        // throws, which rolls the whole payment back.
                        var periodoActual = contexto.periodos.FirstOrDefault(p => p.idConsorcio == consorcioId && p.enCurso == true);

                        // The user code is copied into CD_USUARIO_ALTA of receipt lines and new
                        // cheques; an unknown usuarioId makes this line throw and the operation is
                        // rolled back.
                        var nombreUsuario = contexto.usuarios.FirstOrDefault(u => u.ID_USUARIO == usuarioId).CD_USUARIO;

                        // Only the liquida_periodo_adelantado flag of the loaded consorcio is used
                        // below, to shift each cbte's period back one month.
                        var consor = CargarConsorcio(schema, consorcioId);

                        // Applies the payment to the cbtes when there is an amount to pay or the
                        // payment is compensated; the else branch below handles a pure on-account
                        // deposit.
                        if (totalPago != 0M || PagoCompensado)
                        {
                            // The stored cbtes and their interest rows are loaded once for all
                            // requested ids, with Contains becoming an IN list in the query. The
                            // stored rows are the ones whose balances are changed and saved later.
                            // The caller's entries supply the expected balance, which is used to
                            // detect changes made since they were read.
                            var ids = cbtes.Select(u => u.ID_CBTE).ToList();

                            var listaCbtes = contexto.unidades_cbtes.Where(c => ids.Contains(c.ID_CBTE)).ToList();

                            var listaIntereses = contexto.intereses.Where(i => ids.Contains(i.idCbte)).ToList();

                            traza += string.Format("{0} Cargamos comprobantes e intereses...{1}", sw.Elapsed, Environment.NewLine);

                            // The first entry fixes the unit and consorcio of the first receipt,
                            // so cbtes must contain at least one entry; an empty list throws here
                            // and rolls back.
                            var unidadActual = cbtes[0].ID_UNIDAD;
                            var consorcioBdId = cbtes[0].CD_CONSORCIO;
                            // noLinea numbers the lines within the current receipt and restarts at
                            // zero for each new receipt; noLineaDetalle numbers the movement
                            // details across the whole movement and never restarts.
                            short noLinea = 0;
                            short noLineaDetalle = 0;

                            // The movement amount is the sum of totalValores and totalEfectivo
                            // rather than totalPago; when that sum exceeds totalPago, the
                            // difference is booked on account after the loop.
                            var movimiento = ModeloDatos.movimientos.Createmovimientos(-3, 0, DateTime.Now, "Cobranza", DateTime.Now.ToString("yyyy-MM"), totalValores + totalEfectivo, DateTime.Now, false, idCaja, usuarioId, 0, 0);

                            contexto.movimientos.Add(movimiento);

                            // The first receipt is saved right away together with the movement.
                            // This gives idRecibo, and the movimiento.id used by later receipts
                            // and value numbers, their saved values before any detail refers to
                            // them. result begins with this id.
                            ModeloDatos.unidades_recibo unidadRecibo = ModeloDatos.unidades_recibo.Createunidades_recibo(-3, consorcioBdId, unidadActual, fecha ?? DateTime.Now, 0, 0, movimiento.id, false);
                            unidadRecibo.movimientos = movimiento;
                            contexto.unidades_recibo.Add(unidadRecibo);
                            contexto.SaveChanges();
                            var reciboId = unidadRecibo.idRecibo;
                            result = reciboId.ToString();

                            traza += string.Format("{0} Creamos movimiento y recibo...{1}", sw.Elapsed, Environment.NewLine);

                            // Both are replaced by a new object for every line created; these
                            // initial objects are never added to the context.
                            ModeloDatos.unidades_recibos cbteDeRecibo = new unidades_recibos();
                            movimientos_detalle mdetalle = new movimientos_detalle();

                            // Entries are applied in list order, and the order matters for two
                            // reasons. Receipts change whenever the unit differs from the current
                            // receipt's unit. Interest rows found for one entry are also consumed
                            // and zeroed before later entries with the same unit, concept and
                            // period look at them.
                            foreach (var cbteCambiado in cbtes)
                            {
                                sw2.Restart();
                                // Total interest owed for this entry: the accumulated intereses,
                                // plus interesCalculado only when it is positive. With intereses
                                // 10 and interesCalculado 5 it is 15; with interesCalculado -3 it
                                // stays 10.
                                var pagoInteres = cbteCambiado.intereses + (cbteCambiado.interesCalculado > 0 ? cbteCambiado.interesCalculado : 0);
                                // saldoAnt is the amount that counts as full payment: aPagar equal
                                // to it settles the entry, less is a partial payment, and more
                                // creates an on-account excess.
                                var saldoAnt = cbteCambiado.saldoSumado;
                                // aPagar is rounded to cents, and pagoComprobante, the part that
                                // reduces the stored VL_SALDO, starts as the whole of it.
                                decimal aPagar = Math.Round(cbteCambiado.aPagar, 2);
                                var pagoComprobante = aPagar;
                                var pagoIntereses = 0M;


                                // periodoDelComprobante is the period written on new interest rows
                                // and on receipt lines; it starts as the entry's own period text.
                                string periodoDelComprobante = cbteCambiado.ID_PERIODO;

                                // With advance billing the period is moved back one month, parsing
                                // the text as year-month. Month 07 of a year becomes month 06 of
                                // the same year, month 01 becomes month 12 of the previous year,
                                // and the month is padded to two digits. A period text without a
                                // dash, or with non-numeric parts, throws and rolls back.
                                if (consor.liquida_periodo_adelantado)
                                {
                                    var mespc = Convert.ToInt32((cbteCambiado.ID_PERIODO).Split(new char[] { '-' })[1]);
                                    var aniopc = Convert.ToInt32((cbteCambiado.ID_PERIODO).Split(new char[] { '-' })[0]);
                                    mespc -= 1;
                                    if (mespc < 1)
                                    {
                                        mespc = 12;
                                        aniopc -= 1;
                                    }
                                    periodoDelComprobante = string.Format("{0}-{1}", aniopc, (mespc).ToString("00"));
                                }

                                // Entries with nothing to pay are skipped entirely: no receipt
                                // line, detail or balance change is created for them, and their
                                // aPagar is left as it is.
                                if (aPagar != 0M)
                                {

                                    // Remembers the index of the principal detail created next.
                                    // mdetalle is later replaced by interest and on-account
                                    // details, but the principal line still has to be adjusted
                                    // afterwards.
                                    var noLineaDetalleResult = noLineaDetalle;

                                    // The interest rows for this entry are picked from the
                                    // preloaded list by consorcio, unit, concept and period rather
                                    // than by cbte id, so rows with the same unit, concept and
                                    // period are applied together.
                                    var interesesComp = listaIntereses.Where(i => i.idConsorcio == consorcioId && i.idUnidad == cbteCambiado.ID_UNIDAD && i.idConcepto == cbteCambiado.CD_CBTE_CONCEPTO && i.idPeriodo == cbteCambiado.ID_PERIODO).ToList();

                                    // When the entry reports accumulated interest but none matched
                                    // in memory, the rows are queried directly, this time
                                    // filtering by the entry's own CD_CONSORCIO instead of
                                    // consorcioId.
                                    if (cbteCambiado.intereses > 0 && interesesComp.Count == 0)
                                    {
                                        interesesComp = contexto.intereses
                                                                       .Where(i => i.idConsorcio == cbteCambiado.CD_CONSORCIO
                                                                                    && i.idUnidad == cbteCambiado.ID_UNIDAD
                                                                                    && i.idConcepto == cbteCambiado.CD_CBTE_CONCEPTO
                                                                                    && i.idPeriodo == cbteCambiado.ID_PERIODO).ToList();

                                    }

                                    // Interest calculated on the fly is stored as a new interest
                                    // row with its whole amount outstanding. Its alPeriodo is the
                                    // open period and its idPeriodo is the entry's period, shifted
                                    // if advance billing applies. The row is also added to
                                    // interesesComp so the allocation below pays it in the same
                                    // pass.
                                    if (cbteCambiado.interesCalculado > 0)
                                    {
                                        intereses calc = new intereses()
                                        {
                                            alPeriodo = periodoActual.periodo,
                                            idCbte = cbteCambiado.ID_CBTE,
                                            idConcepto = cbteCambiado.CD_CBTE_CONCEPTO,
                                            idConsorcio = consorcioBdId,
                                            idPeriodo = periodoDelComprobante,
                                            idUnidad = cbteCambiado.ID_UNIDAD,
                                            interes = cbteCambiado.interesCalculado,
                                            montoDeuda = cbteCambiado.VL_SALDO,
                                            porcentaje = periodoActual.interes ?? 0,
                                            saldo = cbteCambiado.interesCalculado
                                        };
                                        contexto.intereses.Add(calc);
                                        interesesComp.Add(calc);
                                    }

                                    // A new receipt starts whenever this entry's unit differs from
                                    // the current receipt's unit. It is saved immediately so its
                                    // idRecibo exists for the details that follow, its id is
                                    // appended to result, and receipt line numbering restarts.
                                    // Units that alternate, such as A, B, A, produce three
                                    // receipts.
                                    if (unidadRecibo.idUnidad != cbteCambiado.ID_UNIDAD)
                                    {
                                        unidadActual = cbteCambiado.ID_UNIDAD;
                                        unidadRecibo = new unidades_recibo
                                        {
                                            total = 0,
                                            fecha = fecha ?? DateTime.Now,
                                            idUnidad = cbteCambiado.ID_UNIDAD,
                                            idConsorcio = cbteCambiado.CD_CONSORCIO,
                                            aCuenta = 0,
                                            idMovimiento = movimiento.id,
                                            anulado = false
                                        };
                                        contexto.unidades_recibo.Add(unidadRecibo);
                                        contexto.SaveChanges();
                                        noLinea = 0;
                                        result += "," + unidadRecibo.idRecibo;
                                    }


                                    // The principal detail is first booked with the full aPagar;
                                    // the branches below subtract the interest part and any excess
                                    // through detalles[...], relying on nroLinea equalling the
                                    // list index. Its noLineaDetalle is the number that the
                                    // unidades_recibos line below takes.
                                    mdetalle = new movimientos_detalle()
                                    {
                                        anulado = false,
                                        idCbteDetalle = cbteCambiado.ID_CBTE,
                                        idConcepto = cbteCambiado.idConcepto,
                                        idConsorcio = cbteCambiado.CD_CONSORCIO,
                                        idUnidad = cbteCambiado.ID_UNIDAD,
                                        idPeriodo = periodoActual.periodo,
                                        idProveedor = -1,
                                        aplicacionPago = -1,
                                        nroLinea = noLineaDetalle++,
                                        importe = aPagar,
                                        idValor = -1,
                                        idSubrubro = -1,
                                        noLineaDetalle = noLinea,
                                        descripcion = "",
                                        idRecibo = unidadRecibo.idRecibo,
                                        movimientos = movimiento
                                    };
                                    detalles.Add(mdetalle);
                                    // The receipt total grows by the full amount paid on the
                                    // entry, interest and excess included.
                                    unidadRecibo.total += aPagar;

                                    // noLinea++ gives this line the current number and then
                                    // advances the counter, so the line matches the noLineaDetalle
                                    // already stored on the principal detail.
                                    cbteDeRecibo = new unidades_recibos
                                    {
                                        idCbte = cbteCambiado.ID_CBTE,
                                        noLinea = noLinea++,
                                        CD_CBTE_CONCEPTO = cbteCambiado.CD_CBTE_CONCEPTO,
                                        CD_CONSORCIO = cbteCambiado.CD_CONSORCIO,
                                        CD_USUARIO_ALTA = nombreUsuario,
                                        DT_ALTA = cbteCambiado.DT_ALTA,
                                        DT_EMISION = cbteCambiado.DT_EMISION,
                                        ID_CAJA = (short?)idCaja,
                                        ID_PERIODO_CAJA = periodoActual.periodo,
                                        ID_PERIODO_CONSORCIO = periodoDelComprobante
                                    };

                                    cbteDeRecibo.ID_UNIDAD = cbteCambiado.ID_UNIDAD;
                                    cbteDeRecibo.LG_ANULADO = false;
                                    cbteDeRecibo.LG_IMPRESO = false;
                                    unidadRecibo.unidades_recibos.Add(cbteDeRecibo);

                                    // Full payment with interest: the stored balance is paid in
                                    // full, since pagoComprobante becomes VL_SALDO, and the
                                    // principal detail keeps only that part. Each interest row
                                    // with an outstanding saldo gets its own detail for that saldo
                                    // and is zeroed. For example, VL_SALDO 100 with 15 of
                                    // interest, saldoAnt 115 and aPagar 115 leave a principal
                                    // detail of 100, plus interest details for the rows'
                                    // outstanding saldos.
                                    if (saldoAnt == aPagar && pagoInteres > 0)
                                    {
                                        pagoComprobante = cbteCambiado.VL_SALDO;

                                        // At this point mdetalle still refers to the principal
                                        // detail, so its nroLinea indexes that line.
                                        detalles[mdetalle.nroLinea].importe -= pagoInteres;

                                        cbteDeRecibo.VL_ACUENTA = 0;
                                        cbteDeRecibo.VL_SALDO = 0;
                                        foreach (var inte in interesesComp)
                                        {
                                            if (inte.saldo != 0)
                                            {
                                                // Interest details use concept -2 and aplicacionPago
                                                // 8, carry the row's alPeriodo as description, and
                                                // share the receipt line number of the entry.
                                                mdetalle = new movimientos_detalle()
                                                {
                                                    anulado = false,
                                                    idCbteDetalle = cbteCambiado.ID_CBTE,
                                                    idConcepto = -2,
                                                    idConsorcio = cbteCambiado.CD_CONSORCIO,
                                                    idUnidad = cbteCambiado.ID_UNIDAD,
                                                    idPeriodo = periodoActual.periodo,
                                                    idProveedor = -1,
                                                    aplicacionPago = 8,
                                                    nroLinea = noLineaDetalle++,
                                                    importe = inte.saldo,
                                                    idValor = -1,
                                                    idSubrubro = -1,
                                                    noLineaDetalle = noLinea,
                                                    descripcion = inte.alPeriodo,
                                                    idRecibo = unidadRecibo.idRecibo,
                                                    movimientos = movimiento
                                                };

                                                detalles.Add(mdetalle);
                                                inte.saldo = 0;
                                            }
                                        }

                                        traza += string.Format("   {0} Aplicamos intereses por el total ({1})...{2}", sw2.Elapsed, cbteCambiado.ID_CBTE, Environment.NewLine);

                                        pagoIntereses = pagoInteres;
                                        cbteDeRecibo.interes = pagoIntereses;
                                    }
                                    else if (saldoAnt == aPagar && pagoInteres == 0)
                                    {
                                        cbteDeRecibo.VL_ACUENTA = 0;
                                        cbteDeRecibo.VL_SALDO = 0;
                                        cbteDeRecibo.interes = 0;
                                    }
                                    else if (pagoInteres > 0)
                                    {
                                        var porcentajeDePago = (aPagar / saldoAnt) * 100;

                                        pagoComprobante = aPagar < saldoAnt ? Math.Round((cbteCambiado.VL_SALDO / 100) * porcentajeDePago, 2) : cbteCambiado.VL_SALDO;
                                        var pagoInte = aPagar - pagoComprobante;

                                        // The cap matters when aPagar exceeds saldoAnt. In that
                                        // case pagoComprobante is the whole VL_SALDO, and the
                                        // remainder of aPagar can be larger than the interest
                                        // owed.
                                        var interesMax = (cbteCambiado.intereses + (cbteCambiado.interesCalculado > 0 ? cbteCambiado.interesCalculado : 0));

                                        if (pagoInte > interesMax)
                                        {
                                            pagoInte = interesMax;
                                        }

                                        // The principal detail is reduced by the interest part; in
                                        // the example above it goes from 60 to 50.
                                        detalles[mdetalle.nroLinea].importe -= pagoInte;

                                        // Partial payment: the line keeps VL_SALDO minus the
                                        // principal paid as its balance, and pagoInte is spent on
                                        // the interest rows in list order. Rows of 6 and 8 with
                                        // pagoInte 10 give details of 6 and 4, leaving the second
                                        // row with saldo 4 and pagoIntereses at 10. Once pagoInte
                                        // is used up, each remaining row with a saldo still gets a
                                        // detail of amount zero and keeps its saldo.
                                        if (aPagar < saldoAnt)
                                        {
                                            cbteDeRecibo.VL_SALDO = cbteCambiado.VL_SALDO - pagoComprobante;
                                            cbteDeRecibo.VL_ACUENTA = 0;

                                            pagoIntereses = 0M;

                                            foreach (var inte in interesesComp)
                                            {
                                                if (inte.saldo != 0)
                                                {
                                                    mdetalle = new movimientos_detalle()
                                                    {
                                                        anulado = false,
                                                        idCbteDetalle = cbteCambiado.ID_CBTE,
                                                        idConcepto = -2,
                                                        idConsorcio = cbteCambiado.CD_CONSORCIO,
                                                        idUnidad = cbteCambiado.ID_UNIDAD,
                                                        idPeriodo = periodoActual.periodo,
                                                        idProveedor = -1,
                                                        aplicacionPago = 8,
                                                        nroLinea = noLineaDetalle++,
                                                        importe = inte.saldo,
                                                        idValor = -1,
                                                        idSubrubro = -1,
                                                        noLineaDetalle = noLinea,
                                                        descripcion = inte.alPeriodo,
                                                        idRecibo = unidadRecibo.idRecibo,
                                                        movimientos = movimiento
                                                    };

                                                    if (inte.saldo <= pagoInte)
                                                    {
                                                        mdetalle.importe = inte.saldo;
                                                        pagoInte -= inte.saldo;
                                                        pagoIntereses += inte.saldo;
                                                        inte.saldo = 0;
                                                    }
                                                    else
                                                    {
                                                        mdetalle.importe = pagoInte;
                                                        inte.saldo -= pagoInte;
                                                        pagoIntereses += pagoInte;
                                                        pagoInte = 0;
                                                    }

                                                    detalles.Add(mdetalle);
                                                }
                                            }

                                            traza += string.Format("   {0} Aplicamos intereses pagando menos ({1})...{2}", sw2.Elapsed, cbteCambiado.ID_CBTE, Environment.NewLine);

                                            // The interest actually paid is stored on the receipt
                                            // line, rounded to cents.
                                            cbteDeRecibo.interes = Math.Round(pagoIntereses, 2);

                                        }
                                        else if (aPagar > saldoAnt)
                                        {
                                            foreach (var inte in interesesComp)
                                            {
                                                if (inte.saldo != 0)
                                                {
                                                    mdetalle = new movimientos_detalle()
                                                    {
                                                        anulado = false,
                                                        idCbteDetalle = cbteCambiado.ID_CBTE,
                                                        idConcepto = -2,
                                                        idConsorcio = cbteCambiado.CD_CONSORCIO,
                                                        idUnidad = cbteCambiado.ID_UNIDAD,
                                                        idPeriodo = periodoActual.periodo,
                                                        idProveedor = -1,
                                                        aplicacionPago = 8,
                                                        nroLinea = noLineaDetalle++,
                                                        importe = inte.saldo,
                                                        idValor = -1,
                                                        idSubrubro = -1,
                                                        noLineaDetalle = noLinea,
                                                        descripcion = inte.alPeriodo,
                                                        idRecibo = unidadRecibo.idRecibo,
                                                        movimientos = movimiento
                                                    };
                                                    detalles.Add(mdetalle);
                                                    inte.saldo = 0;
                                                }
                                            }

                                            traza += string.Format("   {0} Aplicamos intereses pagando de más ({1})...{2}", sw2.Elapsed, cbteCambiado.ID_CBTE, Environment.NewLine);

                                            pagoIntereses = pagoInteres;
                                            cbteDeRecibo.interes = pagoIntereses;

                                            cbteDeRecibo.VL_ACUENTA = 0;
                                            cbteDeRecibo.VL_SALDO = 0;

                                        }

                                    }
                                    else
                                    {
                                        pagoComprobante = aPagar < saldoAnt || aPagar < 0 ? aPagar : cbteCambiado.VL_SALDO;

                                        cbteDeRecibo.VL_ACUENTA = 0;
                                        cbteDeRecibo.VL_SALDO = cbteCambiado.VL_SALDO - pagoComprobante;

                                        if (cbteDeRecibo.VL_SALDO < 0)
                                        {
                                            cbteDeRecibo.VL_SALDO = 0;
                                        }

                                        cbteDeRecibo.interes = 0;

                                    }

                                    // VL_TOTAL is the whole amount paid on the entry; an
                                    // overpayment reduces it to saldoAnt just below.
                                    cbteDeRecibo.VL_TOTAL = aPagar;

                                    // Overpayment, compared at two decimals. The excess saldoAnt -
                                    // aPagar is negative, and the entry's line and its principal
                                    // detail are cut back by it. A separate PC line records the
                                    // excess with a positive VL_TOTAL and a negative VL_ACUENTA
                                    // and VL_SALDO, and the same negative amount is added to the
                                    // receipt's aCuenta. With saldoAnt 100 and aPagar 130,
                                    // pagoCuenta is -30 and the line total becomes 100. The PC
                                    // line shows 30 and -30, and a concept -3 detail of 30 is
                                    // added.
                                    if (aPagar > 0 && Math.Round(aPagar, 2) > Math.Round(saldoAnt, 2))
                                    {
                                        cbteDeRecibo.VL_TOTAL += saldoAnt - aPagar;
                                        detalles[noLineaDetalleResult].importe += saldoAnt - aPagar;
                                        var pagoCuenta = saldoAnt - aPagar;

                                        cbteDeRecibo = new unidades_recibos
                                        {
                                            idCbte = cbteCambiado.ID_CBTE,
                                            noLinea = noLinea++,
                                            CD_CBTE_CONCEPTO = "PC",
                                            CD_CONSORCIO = cbteCambiado.CD_CONSORCIO,
                                            CD_USUARIO_ALTA = nombreUsuario,
                                            DT_ALTA = DateTime.Now,
                                            DT_EMISION = cbteCambiado.DT_EMISION,
                                            ID_CAJA = (short?)idCaja,
                                            ID_PERIODO_CAJA = periodoActual.periodo,
                                            ID_PERIODO_CONSORCIO = periodoDelComprobante,
                                            ID_UNIDAD = cbteCambiado.ID_UNIDAD,
                                            LG_ANULADO = false,
                                            LG_IMPRESO = false,
                                            VL_TOTAL = -pagoCuenta,
                                            VL_ACUENTA = pagoCuenta,
                                            VL_SALDO = pagoCuenta,
                                            interes = 0
                                        };
                                        unidadRecibo.unidades_recibos.Add(cbteDeRecibo);
                                        unidadRecibo.aCuenta += pagoCuenta;

                                        // The on-account detail uses concept -3 and aplicacionPago
                                        // -10, and points at the PC line through that line's
                                        // noLinea.
                                        mdetalle = new movimientos_detalle()
                                        {
                                            anulado = false,
                                            idCbteDetalle = cbteCambiado.ID_CBTE,
                                            idConcepto = -3,
                                            idConsorcio = cbteCambiado.CD_CONSORCIO,
                                            idUnidad = cbteCambiado.ID_UNIDAD,
                                            idPeriodo = periodoActual.periodo,
                                            idProveedor = -1,
                                            aplicacionPago = -10,
                                            nroLinea = noLineaDetalle++,
                                            importe = cbteDeRecibo.VL_TOTAL.GetValueOrDefault(),
                                            idValor = -1,
                                            idSubrubro = -1,
                                            noLineaDetalle = cbteDeRecibo.noLinea,
                                            descripcion = "",
                                            idRecibo = unidadRecibo.idRecibo,
                                            movimientos = movimiento
                                        };
                                        detalles.Add(mdetalle);

                                        traza += string.Format("   {0} Agregamos el pago a cuenta ({1})...{2}", sw2.Elapsed, cbteCambiado.ID_CBTE, Environment.NewLine);

                                    }

                                    // Updates the stored cbte when it has a positive balance, when
                                    // interest was paid, or when it has a negative balance and
                                    // total with a positive concept. The stored balance must equal
                                    // the balance the caller saw, and any difference throws and
                                    // rolls back the whole payment. A stored null counts as zero,
                                    // and an id missing from listaCbtes leaves the lookup null and
                                    // throws as well.
                                    if (cbteCambiado.VL_SALDO > 0 || pagoIntereses > 0 || (cbteCambiado.VL_SALDO < 0 && cbteCambiado.VL_TOTAL < 0 && cbteCambiado.idConcepto > 0))
                                    {
                                        var compEnMemoria = listaCbtes.FirstOrDefault(c => c.ID_CBTE == cbteCambiado.ID_CBTE);

                                        if (compEnMemoria.VL_SALDO.GetValueOrDefault() != cbteCambiado.VL_SALDO)
                                        {
                                            throw new Exception();
                                        }

                                        // After the principal part is subtracted, rounding
                                        // leftovers are cleared. A positive remainder under 0.01
                                        // becomes zero, and so does a negative one that rounds to
                                        // less than 0.02 in size. A balance that was positive is
                                        // never left negative. Paying 50.01 on 50.00 gives -0.01,
                                        // which is set to zero.
                                        compEnMemoria.VL_SALDO -= pagoComprobante;

                                        if (compEnMemoria.VL_SALDO > 0 && compEnMemoria.VL_SALDO < 0.01M)
                                        {
                                            compEnMemoria.VL_SALDO = 0;
                                        }

                                        if (compEnMemoria.VL_SALDO < 0 && Math.Abs(Math.Round(compEnMemoria.VL_SALDO.GetValueOrDefault(), 2)) < 0.02M)
                                        {
                                            compEnMemoria.VL_SALDO = 0;
                                        }

                                        if (compEnMemoria.VL_SALDO < 0 && cbteCambiado.VL_SALDO > 0)
                                        {
                                            compEnMemoria.VL_SALDO = 0;
                                        }
                                    }
                                    else if (cbteCambiado.VL_SALDO < 0 && cbteCambiado.CD_CBTE_CONCEPTO == "NC")
                                    {
                                        var compEnMemoria = listaCbtes.FirstOrDefault(c => c.ID_CBTE == cbteCambiado.ID_CBTE);

                                        if (compEnMemoria.VL_SALDO.GetValueOrDefault() != cbteCambiado.VL_SALDO)
                                        {
                                            throw new Exception();
                                        }

                                        compEnMemoria.VL_SALDO -= pagoComprobante;

                                        if ((compEnMemoria.VL_SALDO < 0 && compEnMemoria.VL_SALDO > -0.01M) || compEnMemoria.VL_SALDO > 0)
                                        {
                                            compEnMemoria.VL_SALDO = 0;
                                        }
                                    }
                                    else if( cbteCambiado.CD_CBTE_CONCEPTO != "NC" && cbteCambiado.idConcepto <= 0)
                                    {
                                        // Es un pago de cuenta si no es una NC
                                        var recibo = contexto.unidades_recibo.FirstOrDefault(r => r.idRecibo == cbteCambiado.ID_CBTE);
                                        if (recibo != null && recibo.aCuenta != 0)
                                        {
                                            recibo.aCuenta += pagoComprobante;
                                        }
                                        periodoDelComprobante = periodoDelComprobante ?? cbteCambiado.ID_PERIODO;
                                        var cbtePC = contexto.unidades_recibos.FirstOrDefault(r => r.ID_RECIBO == cbteCambiado.ID_CBTE
                                                                                                 && r.CD_CBTE_CONCEPTO == "PC"
                                                                                                 && r.ID_PERIODO_CAJA == periodoDelComprobante
                                                                                                 && r.ID_UNIDAD == cbteCambiado.ID_UNIDAD
                                                                                                 && r.VL_ACUENTA != 0
                                                                                                 && r.VL_SALDO == cbteCambiado.VL_SALDO
                                                                                                 && r.noLinea == cbteCambiado.noLinea);

                                        // The principal detail is pointed at the entry's line
                                        // number, or at the PC line's number when one is found,
                                        // and is marked with aplicacionPago -11 instead of -1. The
                                        // PC line's balance drops by pagoComprobante and is capped
                                        // at zero.
                                        detalles[noLineaDetalleResult].noLineaDetalle = cbteCambiado.noLinea;

                                        if (cbtePC != null)
                                        {
                                            cbtePC.VL_SALDO -= pagoComprobante;
                                            detalles[noLineaDetalleResult].noLineaDetalle = cbtePC.noLinea;
                                            if (cbtePC.VL_SALDO > 0)
                                            {
                                                cbtePC.VL_SALDO = 0;
                                            }
                                        }

                                        detalles[noLineaDetalleResult].aplicacionPago   = -11;
                                    }
                                    else
                                    {
                                        var recibo = listaCbtes.FirstOrDefault(r => r.ID_CBTE == cbteCambiado.ID_CBTE);
                                        if (recibo != null)
                                        {
                                            if (recibo.VL_SALDO.GetValueOrDefault() != cbteCambiado.VL_SALDO)
                                            {
                                                throw new Exception();
                                            }

                                            if (recibo.VL_SALDO < 0)
                                            {
                                                recibo.VL_SALDO -= pagoComprobante;
                                                if (recibo.VL_SALDO > 0)
                                                {
                                                    recibo.VL_SALDO = 0;
                                                }
                                            }
                                        }
                                    }
                                
                                    // Zeroing aPagar on the caller's entry records that its amount
                                    // was applied.
                                    cbteCambiado.aPagar = 0;

                                    unidadActual = cbteCambiado.ID_UNIDAD;

                                    traza += string.Format("   {0} Terminamos con el comprobante {1}{2}", sw2.Elapsed, cbteCambiado.ID_CBTE, Environment.NewLine);

                                }
                            }

                            traza += string.Format("{0} Terminamos con los comprobantes...{1}", sw.Elapsed, Environment.NewLine);

                            // Runs only when at least one payment line is a cheque, and loads
                            // those caja_valores rows by IdCheque in a single query.
                            if (lineasPago.Any(l => l.CodigoValor == "CH"))
                            {
                                var idsCheques = lineasPago.Where(l => l.CodigoValor == "CH")
                                                           .Select(l => l.IdCheque).ToList();

                                var cheques = contexto.caja_valores.Where(c => idsCheques.Contains(c.id)).ToList();
                            }

                            // cmv is declared outside the loop and replaced only for non-MB lines,
                            // so the ID_VALOR completion in the else branch below always works on
                            // the most recently created value record.
                            ModeloDatos.caja_movim_valores cmv = new ModeloDatos.caja_movim_valores();

                            foreach (var lineaPago in lineasPago)
                            {
                                var valor = lineaPago.CodigoValor;
                                int numeroValor;
                                // A number that does not parse leaves numeroValor at zero, and the
                                // movement id is then used as the value number.
                                int.TryParse(lineaPago.NumeroValor, out numeroValor);
                                // Every line except MB becomes a caja_movim_valores with default
                                // bank "000", account -1, holder "EF" when none is given, and an
                                // ID_VALOR prefix made of its code and a dash. Non-cheque records
                                // are attached to the movement now. A cheque record is attached
                                // only in the CH case below, after its cheque is resolved.
                                if (valor != "MB")
                                {
                                    cmv = new ModeloDatos.caja_movim_valores();
                                    cmv.CD_VALOR = valor;
                                    cmv.DS_TITULAR = !string.IsNullOrEmpty(lineaPago.TitularValor) ? lineaPago.TitularValor : "EF";
                                    cmv.DT_EMISION = DateTime.Now;
                                    cmv.CD_BANCO = "000";
                                    cmv.CD_BANCO_CUENTA = -1;
                                    cmv.DT_VENCE = lineaPago.VencimientoValor;
                                    cmv.ID_CAJA = (short?)idCaja;
                                    cmv.ID_VALOR = cmv.CD_VALOR + "-";
                                    cmv.VL_IMPORTE = lineaPago.MontoValor;
                                    cmv.NO_VALOR = numeroValor != 0 ? numeroValor : movimiento.id;
                                    cmv.id_cheque = -1;
                                    if (valor != "CH")
                                    {
                                        cmv.movimientos = movimiento;
                                        contexto.caja_movim_valores.Add(cmv);
                                    }
                                }

                                // Lines with extra data are completed according to their value
                                // type; for any other code the switch does nothing.
                                if (lineaPago.DatosValor != null)
                                {
                                    caja_valores cv = new caja_valores();

                                    switch (valor)
                                    {
                                        // A cheque is looked up by IdCheque. A new one becomes a
                                        // caja_valores row with state P, origin RC and ID_VALOR
                                        // "CH-" + bank + "-" + number, and is saved before cv.id
                                        // is read into id_cheque. An existing one is reused, set
                                        // to state P, and updated with the holder and due date. In
                                        // both cases the value record takes the cheque's ID_VALOR
                                        // and is then added to the movement.
                                        case "CH":
                                            var datosChq = lineaPago.DatosValor;
                                            var idValStr = "CH-" + datosChq.CodigoBanco + "-" + cmv.NO_VALOR;
                                            var cheque = contexto.caja_valores.FirstOrDefault(c => c.id == lineaPago.IdCheque);
                                            cmv.CD_BANCO = datosChq.CodigoBanco;
                                            if (cheque == null)
                                            {
                                                cv = new caja_valores()
                                                {
                                                    ID_VALOR = idValStr,
                                                    id = -1,
                                                    CD_BANCO = cmv.CD_BANCO,
                                                    CD_USUARIO_ALTA = nombreUsuario,
                                                    CD_VALOR = "CH",
                                                    CD_VALOR_ESTADO = "P",
                                                    CD_VALOR_ORIGEN = "RC",
                                                    DS_TITULAR = cmv.DS_TITULAR,
                                                    DT_EMISION = DateTime.Now,
                                                    DT_VENCE = cmv.DT_VENCE,
                                                    ID_CAJA = (short?)idCaja,
                                                    NO_VALOR = cmv.NO_VALOR,
                                                    VL_IMPORTE = cmv.VL_IMPORTE,
                                                    DT_ALTA = DateTime.Now
                                                };
                                                contexto.caja_valores.Add(cv);
                                                cmv.ID_VALOR = cv.ID_VALOR;
                                                contexto.SaveChanges();
                                                cmv.id_cheque = cv.id;
                                            }
                                            else
                                            {
                                                cmv.ID_VALOR = cheque.ID_VALOR;
                                                cheque.CD_VALOR_ESTADO = "P";
                                                cheque.DS_TITULAR = cmv.DS_TITULAR;
                                                cheque.DT_VENCE = cmv.DT_VENCE;
                                                cmv.id_cheque = cheque.id;
                                            }
                                            cmv.movimientos = movimiento;
                                            contexto.caja_movim_valores.Add(cmv);
                                            break;
                                        // A bank deposit overrides the bank, account and holder on
                                        // the record already added above. Its ID_VALOR is "BD-",
                                        // the bank code and the number padded to eight digits,
                                        // such as "BD-011-00001234" for number 1234 with bank 011.
                                        case "BD":
                                            var datosBd = lineaPago.DatosValor;
                                            cmv.CD_BANCO = datosBd.CodigoBanco;
                                            cmv.CD_BANCO_CUENTA = datosBd.CodigoBancoCuenta;
                                            cmv.CD_VALOR = "BD";
                                            cmv.DS_TITULAR = lineaPago.TitularValor;
                                            cmv.DT_EMISION = DateTime.Now;
                                            cmv.ID_CAJA = (short?)idCaja;
                                            cmv.ID_VALOR = "BD-" + cmv.CD_BANCO + "-" + numeroValor.ToString("00000000");
                                            cmv.NO_VALOR = numeroValor;
                                            cmv.VL_IMPORTE = lineaPago.MontoValor;
                                            break;

                                        case "MB":
                                            var datosMb = lineaPago.DatosValor.IdValor.Split('-');
                                            var movNoId = new { IdMovimiento = Convert.ToInt32(datosMb[0]), NroLinea = Convert.ToInt32(datosMb[1]) };
                                            var detalleMov = contexto.movimientos_detalle.FirstOrDefault(d => d.idMovimiento == movNoId.IdMovimiento && d.nroLinea == movNoId.NroLinea);
                                            if (detalleMov != null)
                                            {
                                                detalleMov.idConsorcio = -1;
                                                detalleMov.idCbteDetalle = movimiento.id;
                                                detalleMov.idRecibo = movimiento.id;
                                            }

                                            foreach (var valorMovimiento in contexto.caja_movim_valores.Where(c => c.ID_MOVIM == movNoId.IdMovimiento).ToList())
                                            {
                                                valorMovimiento.conciliado = true;
                                                valorMovimiento.comentario = "Conciliado con aplicación en cobranza.";
                                            }

                                            break;
                                    }
                                }
                                else
                                {
                                    // Without extra data, the ID_VALOR prefix is completed with
                                    // the bank code ("000" for EF) and the value number, or with
                                    // the movement id padded to eight digits when no number was
                                    // given. Cash with no number on movement 42 becomes
                                    // "EF-000-00000042".
                                    cmv.ID_VALOR = cmv.ID_VALOR + (cmv.CD_VALOR != "EF" ? cmv.CD_BANCO : "000") + "-" + (numeroValor != 0 ? cmv.NO_VALOR.ToString() : movimiento.id.ToString("00000000"));
                                }
                            }

                            traza += string.Format("{0} Procesamos las líneas de pago ({1})...{2}", sw.Elapsed, lineasPago.Count, Environment.NewLine);

                            // When more was received than totalPago, the difference becomes an
                            // on-account amount on the current receipt, attached to the last
                            // entry. Efectivo 100 and valores 50 against a totalPago of 120 give a
                            // detail and PC line total of 30, with aCuenta, VL_ACUENTA and
                            // VL_SALDO at -30, and the receipt total grows by 30.
                            if (totalPago < totalEfectivo + totalValores)
                            {
                                mdetalle = new movimientos_detalle()
                                {
                                    anulado = false,
                                    idCbteDetalle = cbtes[cbtes.Count - 1].ID_CBTE,
                                    idConcepto = -3,
                                    idConsorcio = cbtes[cbtes.Count - 1].CD_CONSORCIO,
                                    idUnidad = cbtes[cbtes.Count - 1].ID_UNIDAD,
                                    idPeriodo = periodoActual.periodo,
                                    idProveedor = -1,
                                    aplicacionPago = -10,
                                    nroLinea = noLineaDetalle++,
                                    importe = totalEfectivo + totalValores - totalPago,
                                    idValor = -1,
                                    idSubrubro = -1,
                                    noLineaDetalle = noLinea,
                                    descripcion = "",
                                    idRecibo = unidadRecibo.idRecibo,
                                    movimientos = movimiento
                                };
                                detalles.Add(mdetalle);
                                unidadRecibo.total += totalEfectivo + totalValores - totalPago;
                                unidadRecibo.aCuenta += totalPago - (totalEfectivo + totalValores);

                                cbteDeRecibo = new unidades_recibos
                                {
                                    idCbte = cbtes[cbtes.Count - 1].ID_CBTE,
                                    noLinea = noLinea++,
                                    CD_CBTE_CONCEPTO = "PC",
                                    CD_CONSORCIO = cbtes[cbtes.Count - 1].CD_CONSORCIO,
                                    CD_USUARIO_ALTA = nombreUsuario,
                                    DT_ALTA = DateTime.Now,
                                    DT_EMISION = cbtes[cbtes.Count - 1].DT_EMISION,
                                    ID_CAJA = (short?)idCaja,
                                    ID_PERIODO_CAJA = periodoActual.periodo,
                                    ID_UNIDAD = cbtes[cbtes.Count - 1].ID_UNIDAD,
                                    LG_ANULADO = false,
                                    LG_IMPRESO = false,
                                    VL_TOTAL = totalEfectivo + totalValores - totalPago,
                                    VL_ACUENTA = totalPago - (totalEfectivo + totalValores),
                                    VL_SALDO = totalPago - (totalEfectivo + totalValores),
                                    interes = 0,
                                    unidades_recibo = unidadRecibo
                                };

                                // The PC line's consorcio period follows the last entry's period,
                                // shifted back one month under advance billing in the same way as
                                // the entries above.
                                string periodoCajaCbte = cbtes[cbtes.Count - 1].ID_PERIODO;

                                if (consor.liquida_periodo_adelantado)
                                {
                                    var mespc = Convert.ToInt32((periodoCajaCbte).Split(new char[] { '-' })[1]);
                                    var aniopc = Convert.ToInt32((periodoCajaCbte).Split(new char[] { '-' })[0]);
                                    mespc -= 1;
                                    if (mespc < 1)
                                    {
                                        mespc = 12;
                                        aniopc -= 1;
                                    }
                                    periodoCajaCbte = string.Format("{0}-{1}", aniopc, (mespc).ToString("00"));
                                }

                                cbteDeRecibo.ID_PERIODO_CONSORCIO = periodoCajaCbte;
                                unidadRecibo.unidades_recibos.Add(cbteDeRecibo);
                                unidadRecibo.unidades_recibos.Add(cbteDeRecibo);

                                traza += string.Format("{0} Agregamos el pago a cuenta...{1}", sw.Elapsed, Environment.NewLine);

                            }
                            // All details are added at once, and the final SaveChanges writes them
                            // together with the receipt lines, interest rows, balance changes and
                            // values. The commit then makes those writes, and the earlier
                            // intermediate saves, permanent together.
                            contexto.movimientos_detalle.AddRange(detalles);

                            traza += string.Format("{0} Agregamos los detalles del movimiento al contexto...({1}){2}", sw.Elapsed, detalles.Count, Environment.NewLine);
                            contexto.SaveChanges();

                            traza += string.Format("{0} Guardamos...{1}", sw.Elapsed, Environment.NewLine);

                            tran.Commit();
                            traza += string.Format("{0} Finalizamos con un commit...{1}", sw.Elapsed, Environment.NewLine);

                        }
                        else if ((totalPago == 0M && !PagoCompensado) || totalACuenta != 0)
                        {
                            ModeloDatos.unidades_recibo unidadRecibo = new unidades_recibo();

                            var unidadNombre = unidad;
                            var consorcioBdId = consorcioId;
                            short noLineaReabs = 0;
                            short noLinea = 0;
                            unidadRecibo.total = Math.Round(totalEfectivo + totalValores, 2);
                            unidadRecibo.fecha = fecha ?? DateTime.Now;
                            unidadRecibo.idUnidad = unidadNombre;
                            unidadRecibo.idConsorcio = consorcioBdId;
                            unidadRecibo.aCuenta = -Math.Round(totalEfectivo + totalValores, 2);

                            ModeloDatos.unidades_recibos cbteDeRecibo = new unidades_recibos();
                            // The movement is built property by property as a debit and carries
                            // the same rounded total.
                            movimientos movimiento = new movimientos();
                            movimientos_detalle mdetalle = new movimientos_detalle();

                            movimiento.anulado = false;
                            movimiento.descripcion = "Cobranza";
                            movimiento.fecha = DateTime.Now;
                            movimiento.fechaAlta = DateTime.Now;
                            movimiento.idCaja = idCaja;
                            movimiento.idPeriodoCaja = DateTime.Now.ToString("yyyy-MM");
                            movimiento.idUsuario = usuarioId;
                            movimiento.tipo = (int)TipoMovimiento.TipoDebito;
                            movimiento.tipoDoc = 0;
                            movimiento.idDoc = 0;
                            movimiento.total = Math.Round(totalEfectivo + totalValores, 2);

                            contexto.movimientos.Add(movimiento);

                            // A single concept -3 detail with aplicacionPago -10 records the
                            // deposit; its idRecibo is filled in after the receipt is saved.
                            mdetalle.anulado = false;
                            mdetalle.idCbteDetalle = -1;
                            mdetalle.idConcepto = -3;
                            mdetalle.idConsorcio = consorcioBdId;
                            mdetalle.idUnidad = unidadNombre;
                            mdetalle.idPeriodo = periodoActual.periodo;
                            mdetalle.idProveedor = -1;
                            mdetalle.aplicacionPago = -10;
                            mdetalle.nroLinea = noLineaReabs++;
                            mdetalle.importe = Math.Round(totalEfectivo + totalValores, 2);
                            mdetalle.idValor = -1;
                            mdetalle.idSubrubro = -1;
                            mdetalle.noLineaDetalle = noLinea;

                            unidadRecibo.movimientos = movimiento;
                            unidadRecibo.anulado = false;
                            contexto.unidades_recibo.Add(unidadRecibo);
                            // Saving here writes the receipt and the movement, so idRecibo and
                            // movimiento.id exist. The detail is then attached to the movement,
                            // and the value records below can copy movimiento.id into ID_MOVIM.
                            contexto.SaveChanges();
                            var reciboId = unidadRecibo.idRecibo;
                            result = reciboId.ToString();
                            mdetalle.idRecibo = unidadRecibo.idRecibo;
                            movimiento.movimientos_detalle.Add(mdetalle);

                            // The PC line has no cbte (idCbte -1) and uses the open period for
                            // both period fields. It follows the same sign rule as the first
                            // branch: a positive total, with a negative on-account value and
                            // balance.
                            cbteDeRecibo.idCbte = -1;
                            cbteDeRecibo.noLinea = noLinea;
                            cbteDeRecibo.CD_CBTE_CONCEPTO = "PC";
                            cbteDeRecibo.CD_CONSORCIO = consorcioBdId;
                            cbteDeRecibo.CD_USUARIO_ALTA = nombreUsuario;
                            cbteDeRecibo.DT_ALTA = DateTime.Now;
                            cbteDeRecibo.DT_EMISION = DateTime.Now;
                            cbteDeRecibo.ID_CAJA = (short?)idCaja;
                            cbteDeRecibo.ID_PERIODO_CAJA = periodoActual.periodo;
                            cbteDeRecibo.ID_PERIODO_CONSORCIO = periodoActual.periodo;
                            cbteDeRecibo.ID_UNIDAD = unidadNombre;
                            cbteDeRecibo.LG_ANULADO = false;
                            cbteDeRecibo.LG_IMPRESO = false;
                            cbteDeRecibo.VL_ACUENTA = -Math.Round(totalEfectivo + totalValores, 2);
                            cbteDeRecibo.VL_SALDO = -Math.Round(totalEfectivo + totalValores, 2);
                            cbteDeRecibo.VL_TOTAL = Math.Round(totalEfectivo + totalValores, 2);
                            cbteDeRecibo.interes = 0;

                            unidadRecibo.unidades_recibos.Add(cbteDeRecibo);

                            ModeloDatos.caja_movim_valores cmv = new ModeloDatos.caja_movim_valores();

                            // Payment lines are handled as in the first branch, with two
                            // differences: each value record gets ID_MOVIM from the saved
                            // movement, and an MB reassignment is saved immediately.
                            foreach (var lineaPago in lineasPago)
                            {
                                var valor = lineaPago.CodigoValor;
                                int numeroValor = 0;
                                int.TryParse(lineaPago.NumeroValor, out numeroValor);

                                if (valor != "MB")
                                {
                                    cmv = new ModeloDatos.caja_movim_valores();
                                    cmv.CD_VALOR = valor;
                                    cmv.DS_TITULAR = !string.IsNullOrEmpty(lineaPago.TitularValor) ? lineaPago.TitularValor : "EF";
                                    cmv.DT_EMISION = DateTime.Now;
                                    cmv.CD_BANCO = "000";
                                    cmv.CD_BANCO_CUENTA = -1;
                                    cmv.DT_VENCE = lineaPago.VencimientoValor;
                                    cmv.ID_CAJA = (short?)idCaja;
                                    cmv.ID_MOVIM = movimiento.id;
                                    cmv.ID_VALOR = cmv.CD_VALOR + "-";
                                    cmv.VL_IMPORTE = lineaPago.MontoValor;
                                    cmv.NO_VALOR = numeroValor != 0 ? numeroValor : movimiento.id;
                                    cmv.id_cheque = -1;

                                    if (valor != "CH")
                                    {
                                        cmv.movimientos = movimiento;
                                        contexto.caja_movim_valores.Add(cmv);
                                    }
                                }

                                if (lineaPago.DatosValor != null)
                                {
                                    caja_valores cv = new caja_valores();

                                    switch (valor)
                                    {
                                        case "CH":
                                            var datosChq = lineaPago.DatosValor;
                                            var idValStr = "CH-" + datosChq.CodigoBanco + "-" + cmv.NO_VALOR;
                                            var cheque = contexto.caja_valores.FirstOrDefault(c => c.id == lineaPago.IdCheque);
                                            cmv.CD_BANCO = datosChq.CodigoBanco;
                                            if (cheque == null)
                                            {
                                                cv = new caja_valores()
                                                {
                                                    ID_VALOR = idValStr,
                                                    id = -1,
                                                    CD_BANCO = cmv.CD_BANCO,
                                                    CD_USUARIO_ALTA = nombreUsuario,
                                                    CD_VALOR = "CH",
                                                    CD_VALOR_ESTADO = "P",
                                                    CD_VALOR_ORIGEN = "RC",
                                                    DS_TITULAR = cmv.DS_TITULAR,
                                                    DT_EMISION = DateTime.Now,
                                                    DT_VENCE = cmv.DT_VENCE,
                                                    ID_CAJA = (short?)idCaja,
                                                    NO_VALOR = cmv.NO_VALOR,
                                                    VL_IMPORTE = cmv.VL_IMPORTE,
                                                    DT_ALTA = DateTime.Now
                                                };

                                                contexto.caja_valores.Add(cv);
                                                cmv.ID_VALOR = cv.ID_VALOR;
                                                contexto.SaveChanges();
                                                cmv.id_cheque = cv.id;
                                            }
                                            else
                                            {
                                                cmv.ID_VALOR = cheque.ID_VALOR;
                                                cheque.CD_VALOR_ESTADO = "P";
                                                cheque.DS_TITULAR = cmv.DS_TITULAR;
                                                cheque.DT_VENCE = cmv.DT_VENCE;
                                                cmv.id_cheque = cheque.id;
                                            }
                                            cmv.movimientos = movimiento;
                                            contexto.caja_movim_valores.Add(cmv);
                                            break;
                                        case "BD":
                                            var datosBd = lineaPago.DatosValor;
                                            cmv.CD_BANCO = datosBd.CodigoBanco;
                                            cmv.CD_BANCO_CUENTA = datosBd.CodigoBancoCuenta;
                                            cmv.CD_VALOR = "BD";
                                            cmv.DS_TITULAR = lineaPago.TitularValor;
                                            cmv.DT_EMISION = DateTime.Now;
                                            cmv.ID_CAJA = (short?)idCaja;
                                            cmv.ID_VALOR = "BD-" + cmv.CD_BANCO + "-" + numeroValor.ToString("00000000");
                                            cmv.NO_VALOR = numeroValor;
                                            cmv.VL_IMPORTE = lineaPago.MontoValor;
                                            break;

                                        case "MB":
                                            var datosMb = lineaPago.DatosValor.IdValor.Split('-');
                                            var movNoId = new { IdMovimiento = Convert.ToInt32(datosMb[0]), NroLinea = Convert.ToInt32(datosMb[1]) };
                                            var detalleMov = contexto.movimientos_detalle.FirstOrDefault(d => d.idMovimiento == movNoId.IdMovimiento && d.nroLinea == movNoId.NroLinea);

                                            if (detalleMov != null)
                                            {
                                                detalleMov.idConsorcio = -1;
                                                detalleMov.idCbteDetalle = movimiento.id;
                                                detalleMov.idRecibo = movimiento.id;
                                                contexto.SaveChanges();
                                            }

                                            foreach (var valorMovimiento in contexto.caja_movim_valores.Where(c => c.ID_MOVIM == movNoId.IdMovimiento).ToList())
                                            {
                                                valorMovimiento.conciliado = true;
                                                valorMovimiento.comentario = "Conciliado con aplicación en cobranza.";
                                            }

                                            break;
                                    }
                                }
                                else
                                {
                                    cmv.ID_VALOR = cmv.ID_VALOR + (cmv.CD_VALOR != "EF" ? cmv.CD_BANCO : "000") + "-" + (numeroValor != 0 ? cmv.NO_VALOR.ToString() : movimiento.id.ToString("00000000"));
                                }
                            }

                            // Writes the detail, PC line, values and cheque changes, then commits.
                            contexto.SaveChanges();
                            tran.Commit();
                        }
                    }
                    catch
                    {
                        tran.Rollback();
                        result = null;
                        return result;
                    }
                }
            }

            // On success, result holds the receipt ids in the order the receipts were created.
            return result;
        }
    }
}
