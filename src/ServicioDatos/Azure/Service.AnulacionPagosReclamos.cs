/*
 * Implements three groups of data operations for the service: it cancels supplier payments,
 * manages claims (Reclamo) and their answers, and computes and stores balance rounding for units.
 * Every method opens its own context for the given schema through Modelo.ObtenerContexto and
 * disposes it before returning. AnularPagoConIdMovimiento runs extra checks and then hands the
 * payment id to AnularPago. AnularPago reports its outcome as a "code|message" string instead of
 * throwing. CargarRedondeoUnidades builds preview lines, and GuardarRedondeoUnidades turns lines
 * of that shape into unit comprobantes.
 */
using ModeloDatos;
using ModeloDatos.Tipos;
using Npgsql;
using ServicioDatos.Azure.Code;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.Linq;
using System.ServiceModel.Activation;
using System.Web;
using System.Xml.Serialization;
using Tipos;
using Tipos.Reclamos;
using Tipos.Tipos;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        #region Anulaciones
        /// <summary>
        /// Finds the payment order through its movement id and lets it be cancelled here only when
        /// it has one detail and its movement has one detail. Otherwise it returns code 4 or 5 and
        /// points the user to the payments query screen.
        /// </summary>
        public string AnularPagoConIdMovimiento(string schema, int idMovimiento, int idUsuario)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                var op = contexto.proveed_opago.Include("proveed_opago_detalles").FirstOrDefault(o => o.idMovimiento == idMovimiento);
                if (op == null)
                {
                    return "0|El movimiento no existe.";
                }

                // Orders that pay several comprobantes are rejected with code 4, so the
                // single-step path below only ever reverses one comprobante line.
                if (op.proveed_opago_detalles.Count() > 1)
                {
                    return "4|Esta intentando anular un pago de multiples comprobantes.<br> Debera hacerlo desde consulta de pagos.";
                }

                var mov = contexto.movimientos.Include("movimientos_detalle").FirstOrDefault(o => o.id == idMovimiento);
                // A movement with more than one detail line is rejected with code 5.
                if (mov.movimientos_detalle.Count() > 1)
                {
                    return "5|Esta intentando anular un pago con multiples movimientos.<br> Debera hacerlo desde consulta de pagos.";
                }

                // AnularPago opens its own context and reloads the order by id, so nothing loaded
                // in this context is reused there.
                return AnularPago(schema, op.id, idUsuario);
            }
        }

        /// <summary>
        /// Returns "-1|..." on success. Other codes are 0 (no order), 1 (already cancelled), 2 (an
        /// applied payment on account, or the reason returned by PuedeSerAnulado), 3 (closed
        /// period), 5 (already recorded in anulaciones) and 10 (exception, with message and stack
        /// trace joined by &lt;br&gt;).
        /// </summary>
        public string AnularPago(string schema, int idOpago, int idUsuario)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                var op = contexto.proveed_opago.Include("proveed_opago_detalles").FirstOrDefault(o => o.id == idOpago);
                if (op == null)
                {
                    return "0|El movimiento no existe.";
                }

                if (op.anulado)
                {
                    return "1|El movimiento ya habia sido anulado.";
                }

                // The result is computed here but checked only after the tipo 2 test, so an
                // applied payment on account reports that message first.
                string error = PuedeSerAnulado(schema, op.idMovimiento);

                // For a tipo 2 order, aCuenta must still equal total, meaning none of it has been
                // applied. For example, total 1000 with aCuenta 400 is rejected.
                if (op.tipo == 2 && op.total != op.aCuenta)
                {
                    return "2|Está intentando anular un pago a cuenta que ya ha sido aplicado total o parcialmente.";
                }

                if (!string.IsNullOrWhiteSpace(error))
                {
                    return "2|" + error;
                }

                // The connection is opened before the transaction begins, so the queries and both
                // SaveChanges calls below run on it inside the one ReadCommitted transaction.
                contexto.Database.Connection.Open();
                using (var transaccion = contexto.Database.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // This loop acts as an existence test. The first movement detail whose
                        // consortium (id above 0) has its period marked cerrado returns code 3
                        // before any entity has been changed.
                        foreach (var detalle in contexto.movimientos_detalle.Where(d => d.idMovimiento == op.idMovimiento).ToList().Where(detalle => detalle.idConsorcio > 0 && contexto.periodos.Any(p => p.idConsorcio == detalle.idConsorcio && p.periodo == detalle.idPeriodo && p.cerrado)))
                        {
                            return "3|Está intentando anular un pago aplicado a un consorcio en un período que se encuentra cerrado.";
                        }

                        // Every order that shares the movement is cancelled, not only the one
                        // requested, because they are all reversed together with that movement.
                        foreach (var opago in contexto.proveed_opago.Include("proveed_opago_detalles").Where(o => o.idMovimiento == op.idMovimiento).ToList())
                        {
                            opago.anulado = true;
                            foreach (var detalle in opago.proveed_opago_detalles)
                            {
                                // Types 1 and 13 give the paid amount back to the comprobante
                                // balance, both in the header and in the line given by lineaCbte.
                                // For example, importe 500 on a balance of 200 leaves 700 in each.
                                if (detalle.tipoPago == 1 || detalle.tipoPago == 13)
                                {
                                    var cbte = contexto.proveed_cbtes.Include("proveed_cbtes_detalle").FirstOrDefault(c => c.ID_CBTE == detalle.idCbte);
                                    cbte.VL_SALDO = cbte.VL_SALDO + detalle.importe;
                                    cbte.proveed_cbtes_detalle.FirstOrDefault(c => c.NO_LINEA == detalle.lineaCbte).VL_SALDO += detalle.importe;
                                }
                                else if (detalle.tipoPago == 12)
                                {
                                    // For type 12, idCbte holds the id of another payment order,
                                    // whose unapplied aCuenta amount gets the importe back.
                                    contexto.proveed_opago.FirstOrDefault(o => o.id == detalle.idCbte).aCuenta += detalle.importe;
                                }
                                else if (detalle.tipoPago == 2 && detalle.idCbte > 0)
                                {
                                    // For type 2, a positive idCbte also names a payment order,
                                    // and that order is marked cancelled as well.
                                    contexto.proveed_opago.FirstOrDefault(o => o.id == detalle.idCbte).anulado = true;
                                }
                            }
                        }

                        // The original movement is flagged cancelled and is kept. A counter
                        // movement with the opposite tipoDoc sign and the same total offsets it.
                        var mv = contexto.movimientos.Include("movimientos_detalle")
                            .FirstOrDefault(m => m.id == op.idMovimiento);
                        mv.anulado = true;
                        // The counter movement uses tipo 0 and the current year-month as its cash
                        // period, whatever period the original was in.
                        var mvAnulacion = new movimientos
                        {
                            anulado = false,
                            descripcion = "Reingreso por anulacion.",
                            fecha = DateTime.Now,
                            fechaAlta = DateTime.Now,
                            idCaja = mv.idCaja,
                            idDoc = mv.idDoc,
                            idPeriodoCaja = DateTime.Now.ToString("yyyy-MM"),
                            idUsuario = idUsuario,
                            tipo = 0,
                            tipoDoc = -1 * mv.tipoDoc,
                            total = mv.total,
                            movimientos_detalle = new List<movimientos_detalle>(),
                        };
                        contexto.movimientos.Add(mvAnulacion);
                        // Each original detail is flagged cancelled and copied field by field into
                        // the counter movement, so the offset keeps the same consortium, period,
                        // concept and amounts.
                        foreach (var det in mv.movimientos_detalle)
                        {
                            det.anulado = true;
                            var detalle = new movimientos_detalle
                            {
                                aplicacionPago = det.aplicacionPago,
                                idCbteDetalle = det.idCbteDetalle,
                                idConcepto = det.idConcepto,
                                idConsorcio = det.idConsorcio,
                                idPeriodo = det.idPeriodo,
                                idProveedor = det.idProveedor,
                                idRecibo = det.idRecibo,
                                idSubrubro = det.idSubrubro,
                                idUnidad = det.idUnidad,
                                idValor = det.idValor,
                                importe = det.importe,
                                noLineaDetalle = det.noLineaDetalle,
                                nroLinea = det.nroLinea,
                            };
                            mvAnulacion.movimientos_detalle.Add(detalle);
                            // For application 40, idValor holds the id of the movement that
                            // applied the credit note. That movement is also cancelled and offset
                            // by a tipo 1 counter movement carrying copies of its details.
                            if (det.aplicacionPago == 40)  // Pago a proveedor con NC.
                            {
                                var mvOriginal = contexto.movimientos.Include("movimientos_detalle").FirstOrDefault(m => m.id == det.idValor);
                                // When no movement matches idValor, the credit note part is
                                // skipped without error.
                                if (mvOriginal != null)
                                {
                                    var mvAnulacionNC = new movimientos
                                    {
                                        anulado = false,
                                        descripcion = "Egreso por anulación de aplicación de NC.",
                                        fecha = DateTime.Now,
                                        fechaAlta = DateTime.Now,
                                        idCaja = mvOriginal.idCaja,
                                        idDoc = mvOriginal.idDoc,
                                        idPeriodoCaja = DateTime.Now.ToString("yyyy-MM"),
                                        idUsuario = idUsuario,
                                        tipo = 1,
                                        tipoDoc = -1 * mvOriginal.tipoDoc,
                                        total = mvOriginal.total,
                                        movimientos_detalle = new List<movimientos_detalle>(),
                                    };
                                    contexto.movimientos.Add(mvAnulacionNC);
                                    mvOriginal.anulado = true;
                                    foreach (var detOriginalNC in mvOriginal.movimientos_detalle)
                                    {
                                        detOriginalNC.anulado = true;
                                        var detalleAnulacionNC = new movimientos_detalle
                                        {
                                            aplicacionPago = detOriginalNC.aplicacionPago,
                                            idCbteDetalle = detOriginalNC.idCbteDetalle,
                                            idConcepto = detOriginalNC.idConcepto,
                                            idConsorcio = detOriginalNC.idConsorcio,
                                            idPeriodo = detOriginalNC.idPeriodo,
                                            idProveedor = detOriginalNC.idProveedor,
                                            idRecibo = detOriginalNC.idRecibo,
                                            idSubrubro = detOriginalNC.idSubrubro,
                                            idUnidad = detOriginalNC.idUnidad,
                                            idValor = detOriginalNC.idValor,
                                            importe = detOriginalNC.importe,
                                            noLineaDetalle = detOriginalNC.noLineaDetalle,
                                            nroLinea = detOriginalNC.nroLinea,
                                        };
                                        mvAnulacionNC.movimientos_detalle.Add(detalleAnulacionNC);
                                    }
                                }
                            }
                        }

                        // Saving here gives mvAnulacion its database id, which the cash value rows
                        // and the anulaciones record below need.
                        contexto.SaveChanges();

                        // Each cash value row of the original movement is copied onto the counter
                        // movement. An empty bank code becomes "000" and an empty holder becomes a
                        // single space.
                        foreach (var cajaVal in contexto.caja_movim_valores.Where(c => c.ID_MOVIM == op.idMovimiento).ToList())
                        {
                            // The cast to int drops the fractional part of the bank account value,
                            // so 12.7 is stored as 12.
                            var cuentaBanco = (int) cajaVal.CD_BANCO_CUENTA;

                            var cajaValAnulacion = new caja_movim_valores()
                            {
                                CD_BANCO = string.IsNullOrEmpty(cajaVal.CD_BANCO) ? "000" : cajaVal.CD_BANCO,
                                CD_BANCO_CUENTA = Convert.ToDecimal(cuentaBanco),
                                CD_VALOR = cajaVal.CD_VALOR,
                                DS_TITULAR = string.IsNullOrEmpty(cajaVal.DS_TITULAR) ? " " : cajaVal.DS_TITULAR,
                                DT_EMISION = cajaVal.DT_EMISION,
                                DT_VENCE = cajaVal.DT_VENCE,
                                ID_CAJA = cajaVal.ID_CAJA,
                                movimientos = mvAnulacion,
                                ID_MOVIM = mvAnulacion.id,
                                ID_VALOR = cajaVal.ID_VALOR,
                                NO_VALOR = cajaVal.NO_VALOR,
                                VL_IMPORTE = cajaVal.VL_IMPORTE,
                                id_cheque = cajaVal.id_cheque
                            };
                            contexto.caja_movim_valores.Add(cajaValAnulacion);
                            // For a cheque ("CH") with no bank account (value 0 or less), the
                            // linked caja_valores row is set back to state "P".
                            if (cajaVal.CD_VALOR == "CH" && cajaVal.CD_BANCO_CUENTA <= 0)
                            {
                                var cheque = contexto.caja_valores.FirstOrDefault(v => v.id == cajaVal.id_cheque);
                                cheque.CD_VALOR_ESTADO = "P";
                            }
                        }
                        // tipo 1 in anulaciones marks a supplier payment. idContra links the
                        // cancellation to the counter movement.
                        var anulacion = new anulaciones
                        {
                            descripcion = "Anulacion de pago a proveedor - " + op.idProveedor,
                            fecha = DateTime.Now,
                            idAnulado = op.id,
                            idUsuario = idUsuario,
                            tipo = 1,
                            idContra = mvAnulacion.id
                        };
                        // A record with the same tipo and idAnulado means this order was already
                        // cancelled. The rollback also undoes the first SaveChanges, so the check
                        // stays atomic with all the changes above.
                        if (contexto.anulaciones.FirstOrDefault(a => a.tipo == anulacion.tipo && a.idAnulado == anulacion.idAnulado) != null)
                        {
                            transaccion.Rollback();
                            return "5|Se intentó anular el mismo pago más de una vez.";
                        }

                        contexto.anulaciones.Add(anulacion);
                        contexto.SaveChanges();
                        transaccion.Commit();
                        return "-1|Anulado correctamente.";
                    }
                    catch (Exception ex)
                    {
                        // Any exception undoes every change made in the transaction and is
                        // reported as code 10 with the inner exception appended when there is one.
                        transaccion.Rollback();
                        return "10|Hubo un error no especificado al anular.|" + ex.Message + "<br>" + ex.StackTrace + (ex.InnerException != null ? "<br>" + ex.InnerException.Message + "<br>" + ex.InnerException.StackTrace : "");
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds the claim query one filter at a time and applies only the filters whose arguments
        /// are set.
        /// </summary>
        public IEnumerable<Reclamo> ListadoReclamos(string schema, int idConsorcio, string idUnidad, bool mostrarResueltos, DateTime desde)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                var q = contexto.Reclamo.Where(r => true);
                // An idConsorcio of 0 or less means all consortia.
                if (idConsorcio > 0)
                {
                    q = q.Where(r => r.IdConsorcio == idConsorcio);
                }
                // An empty unit or "00-000" means no unit filter, the same value
                // CargarRedondeoUnidades treats as all units.
                if (!string.IsNullOrWhiteSpace(idUnidad) && idUnidad != "00-000")
                {
                    q = q.Where(r => r.IdUnidad == idUnidad);
                }
                // Unless resolved claims are requested, Cerrado and Rechazado claims are left out.
                if (!mostrarResueltos)
                {
                    q = q.Where(r => r.Estado != EstadoReclamo.Cerrado && r.Estado != EstadoReclamo.Rechazado);
                }
                // Any date up to the year 1000, including default(DateTime), turns off the date
                // filter.
                if (desde > new DateTime(1000, 1, 1))
                {
                    q = q.Where(r => r.Fecha >= desde);
                }
                // The list is materialized before the context is disposed, so callers receive
                // loaded entities rather than a pending query.
                return q.ToList();
            }
        }

        public Reclamo CargarReclamo(string schema, Guid id)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                // Returns null when no claim has that id.
                return contexto.Reclamo.FirstOrDefault(r => r.Id == id);
            }
        }

        /// <summary>
        /// Appends an answer to the claim's ExtraData and creates the container with an empty set
        /// the first time. Returns the updated claim, or null without saving when the id is
        /// unknown.
        /// </summary>
        public Reclamo AgregarRespuesta(string schema, Guid id, RespuestaReclamo respuesta)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                var rec = contexto.Reclamo.FirstOrDefault(r => r.Id == id);
                if (rec != null)
                {
                    if (rec.ExtraData == null)
                    {
                        rec.ExtraData = new DataReclamo { Respuestas = new HashSet<RespuestaReclamo>() };
                    }

                    var ed = rec.ExtraData;
                    ed.Respuestas.Add(respuesta);
                    // The same object is assigned back to ExtraData before saving, so the property
                    // setter runs with the updated answers.
                    rec.ExtraData = ed;
                    contexto.SaveChanges();
                }
                return rec;
            }
        }

        /// <summary>
        /// Sets the state without checking the previous one. Returns null when the id is unknown.
        /// </summary>
        public Reclamo CambiarEstadoReclamo(string schema, Guid id, EstadoReclamo estado)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                var rec = contexto.Reclamo.FirstOrDefault(r => r.Id == id);
                if (rec != null)
                {
                    rec.Estado = estado;
                    contexto.SaveChanges();
                }
                return rec;
            }
        }

        /// <summary>
        /// Flags as read only the answers written by the user who filed the claim, matched on
        /// IdUsuario. It saves even when there is nothing to flag.
        /// </summary>
        public Reclamo MarcarRespuestasLeidas(string schema, Guid id)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                var rec = contexto.Reclamo.FirstOrDefault(r => r.Id == id);
                if (rec != null)
                {
                    var ed = rec.ExtraData;
                    if (ed?.Respuestas != null)
                    {
                        foreach (var respuesta in ed.Respuestas)
                        {
                            if (respuesta.IdUsuario == rec.IdUsuario)
                            {
                                respuesta.Leida = true;
                            }
                        }
                    }

                    rec.ExtraData = ed;
                    contexto.SaveChanges();
                }
                return rec;
            }
        }

        /// <summary>
        /// Counts claims in state Nuevo or NoIngresado across the whole schema. The rows are loaded
        /// first and then counted in memory.
        /// </summary>
        public int ReclamosNuevosPendientes(string schema)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                return contexto.Reclamo.Where(r => r.Estado == EstadoReclamo.Nuevo || r.Estado == EstadoReclamo.NoIngresado)?.ToList().Count ?? 0;
            }
        }

        /// <summary>
        /// Computes, for each unit, the current balance, the rounded balance and their difference,
        /// without storing anything. idTipo picks the rule: -1 none, 0 one decimal, 1 whole units,
        /// 2 cents taken from the unit number.
        /// </summary>
        public IList<LineaRedondeo> CargarRedondeoUnidades(string schema, int idConsorcio, string idUnidad, int idTipo)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                List<LineaRedondeo> retorno = new List<LineaRedondeo>();

                List<ModeloDatos.Tipos.ComboItemStr> unidades = ComboUnidades(schema, idConsorcio, false, false, false).ToList();
                // A specific unit narrows the list to that unit. "00-000" keeps all units of the
                // consortium except those of type "PT".
                if (idUnidad != "00-000")
                    unidades = unidades.Where(u => u.ID == idUnidad).ToList();
                else
                {
                    List<string> porterias = contexto.unidades.Where(u => u.CD_CONSORCIO == idConsorcio && u.CD_UNIDAD_TIPO == "PT")
                        .Select(u => u.ID_UNIDAD).ToList();
                    unidades = unidades.Where(u => !porterias.Contains(u.ID)).ToList();
                }

                foreach (var unidad in unidades)
                {
                    // The balance is taken up to tomorrow, so movements dated today are included.
                    decimal saldo = SaldoAnteriorUnidad(schema,unidad.ID, DateTime.Now.AddDays(1));
                    decimal redondeo = saldo;
                    // Balances of zero or less are never rounded, so their difference is 0. An
                    // idTipo outside the switch cases also leaves the balance unchanged.
                    if (saldo > 0)
                    {
                        switch (idTipo)
                        {
                            case -1:
                                redondeo = saldo;
                                break;
                            case 0:
                                // Math.Round without a mode rounds halves to even: 10.25 gives
                                // 10.2 and 10.35 gives 10.4.
                                redondeo = Math.Round(saldo, 1);
                                break;
                            case 1:
                                // Convert.ToInt32 also rounds halves to even: 10.5 gives 10 and
                                // 11.5 gives 12.
                                redondeo = Convert.ToInt32(saldo);
                                break;
                            case 2:
                                // The last two digits of the number after the dash become the
                                // cents. For unit "12-034": "034" is padded to "0034" and gives
                                // 34, that is 0.34. A balance of 1250.80 gives ToInt32(1250.46) =
                                // 1250, then 1250.34.
                                redondeo = Convert.ToInt32(saldo -
                                                           Convert.ToDecimal(unidad.ID.Split('-')[1].PadLeft(4, '0').Substring(2)) / 100) + Convert.ToDecimal(unidad.ID.Split('-')[1].PadLeft(4, '0').Substring(2)) / 100;
                                // A result can go below zero when the balance is smaller than the
                                // cents. For example, 0.10 with cents 0.99 gives ToInt32(-0.89) =
                                // -1, then -0.01, so the balance is kept unchanged.
                                if (redondeo < 0)
                                    redondeo = saldo;
                                break;
                        }
                    }

                    // A positive difference raises the balance, and a negative one lowers it. The
                    // save step uses that sign to pick the debit or credit concept.
                    decimal finalRedondeo = redondeo - saldo;

                    retorno.Add(new LineaRedondeo
                    {
                        IdUnidad = unidad.ID,
                        NombreUnidad = unidad.Nombre,
                        Detalle = idTipo < 0 ? "" : "Redondeo",
                        SaldoPrevio = saldo,
                        Redondeo = finalRedondeo,
                        SaldoFinal = redondeo
                    });
                }

                return retorno;
            }
        }

        /// <summary>
        /// Writes one "FC" unit comprobante per line with a non-zero difference, for the
        /// consortium's current period. Returns false after logging when anything fails.
        /// </summary>
        public bool GuardarRedondeoUnidades(string schema, int idConsorcio, int idConcepto, DateTime? vencimiento, string usuario, IList<LineaRedondeo> listado)
        {
            try
            {
                using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
                {
                    // The consortium is read from the first line's unit id ("12-034" gives 12) and
                    // replaces the argument. An empty list throws here, which is caught below and
                    // gives false.
                    idConsorcio = Convert.ToInt32(listado.FirstOrDefault().IdUnidad.Split('-')[0]);
                    // Only modalidad 2 concepts are used, either belonging to this consortium or
                    // shared across all (idconsorcio -1).
                    var conceptos = contexto.conceptosfacturacion.Where(c =>
                        (c.idconsorcio == idConsorcio || c.idconsorcio == -1) && c.modalidad == 2).ToList();

                    var periodo = ObtenerPeriodoActualConsorcio(schema, idConsorcio);

                    conceptosfacturacion concepto = conceptos.FirstOrDefault(c => c.id == idConcepto);
                    string codigoConcepto = "";
                    DateTime venceDate = periodo.vencimiento;

                    // Without an explicit due date, the period's due date is used with entry type
                    // "R". A supplied date is used with type "M".
                    string tipoRedondeo = "R";
                    if (vencimiento.HasValue)
                    {
                        venceDate = vencimiento.Value;
                        tipoRedondeo = "M";
                    }
                    foreach (var linea in listado)
                    {
                        // Lines with no difference create no comprobante.
                        if (linea.Redondeo == 0) continue;
                        // Concept -1 chooses ND for positive differences and NC for negative ones.
                        // -2 chooses DI and NC. Any other value keeps the concept fetched by id
                        // for every line.
                        if (idConcepto == -1)
                        {
                            codigoConcepto = linea.Redondeo > 0 ? "ND" : "NC";

                            concepto = conceptos.FirstOrDefault(c => c.codigo == codigoConcepto);
                        }
                        if (idConcepto == -2)
                        {
                            codigoConcepto = linea.Redondeo > 0 ? "DI" : "NC";

                            concepto = conceptos.FirstOrDefault(c => c.codigo == codigoConcepto);
                        }

                        // Balance and total both equal the signed difference, so a credit line
                        // stores a negative amount.
                        unidades_cbtes cbte = new unidades_cbtes
                        {
                            CD_CBTE = "FC",
                            CD_CBTE_CONCEPTO = concepto.codigo,
                            CD_CONSORCIO = idConsorcio,
                            CD_USUARIO_ALTA = usuario,
                            DS_CBTE_DETALLE = linea.Detalle,
                            DT_ALTA = DateTime.Now,
                            DT_EMISION = DateTime.Now,
                            DT_VENCE = venceDate,
                            ID_CBTE_ORIGEN = 0,
                            ID_PERIODO = periodo.periodo,
                            ID_UNIDAD = linea.IdUnidad,
                            idConcepto = concepto.id,
                            LG_ANULADO = false,
                            TP_INGRESO = tipoRedondeo,
                            VL_SALDO = linea.Redondeo,
                            VL_TOTAL = linea.Redondeo,
                        };
                        contexto.unidades_cbtes.Add(cbte);
                    }
                    // All comprobantes are written in this one call. An exception earlier in the
                    // loop, such as a concept code missing from the list, leaves nothing stored.
                    contexto.SaveChanges();
                    return true;
                }
            }
            catch (Exception e)
            {
                // The exception is only logged. Callers see just the false result.
                LogException(e);
            }
            return false;
        }
    }
}
