/*
 * Runs the collections side of the service: it checks that vouchers and receipt lines still carry
 * the balances a caller expects, lists the receipts of a movement, saves a collection, matches
 * building/unit codes from a file to units and their balances, annuls a saved collection, and
 * offsets negative unit balances against debts. Each public method opens its own context with
 * Modelo.ObtenerContexto(schema) and disposes it before returning. AplicarSaldoNegativoUnidades
 * builds voucher lists from ComprobantesParaCobranzas and hands them to GuardarCobranza.
 * AnularCobranza undoes a collection's effects inside one database transaction by recording an
 * opposite movement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using ModeloDatos;
using AdministracionGlobal.Ayudantes;
using ModeloDatos.Tipos;
using System.Transactions;
using System.Data.Entity;
using ServicioDatos.Azure.Code;


using IsolationLevel = System.Data.IsolationLevel;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        /// <summary>
        /// Returns false on the first matching voucher or receipt line that is annulled or whose
        /// stored VL_SALDO differs from the caller's expected balance. Otherwise it returns true,
        /// including when both inputs are null or empty. Requested ids with no row in the database
        /// are not checked at all. Example: cbtes {10: 500m} against a stored voucher 10 with
        /// VL_SALDO 450 gives false.
        /// </summary>
        public bool PuedeCobrarse(string schema, Dictionary<int, decimal> cbtes, List<TComprobacionPago> recibos)
        {
            using (var entities = Modelo.ObtenerContexto(schema))
            {
                if (cbtes != null && cbtes.Count > 0)
                {
                    // The dictionary keys are copied into a plain int array so the Contains inside
                    // the entity query below tests against an array.
                    var comprobantes = new int[cbtes.Count];
                    cbtes.Keys.CopyTo(comprobantes, 0);

                    foreach (var cbte in entities.unidades_cbtes.Where(u => comprobantes.Contains(u.ID_CBTE)))
                        {
                            // This lookup always finds an entry, because the query only returns
                            // vouchers whose ID_CBTE is one of the dictionary keys.
                            var cbteEntrante = cbtes.FirstOrDefault(c => c.Key == cbte.ID_CBTE);
                            if (cbte.LG_ANULADO)
                            {
                                return false;
                            }
                            else if (cbte.VL_SALDO != cbteEntrante.Value)
                            {
                                return false;
                            }
                        }
                }

                // Receipt lines are identified by the pair (Id, Linea). One query per pair is
                // chained with Union, and the combined query runs once, when the foreach below
                // enumerates it.
                if (recibos != null && recibos.Count > 0)
                {
                    // The pair is first copied into locals so the query filter compares against
                    // simple values rather than a list element.
                    var _id = recibos[0].Id;
                    var _linea = recibos[0].Linea;
                    var _recibos = entities.unidades_recibos.Where(rec => rec.ID_RECIBO == _id && rec.noLinea == _linea);
                    if (recibos.Count > 1)
                    {
                        for (int i = 1; i < recibos.Count; i++)
                        {
                            // These locals are declared inside the loop so each deferred query
                            // captures its own pair. Capturing i instead would make every query
                            // use the value i holds when the union finally executes.
                            var _idRecibo = recibos[i].Id;
                            var _lineaRecibo = recibos[i].Linea;
                            var _rec = entities.unidades_recibos.Where(r => r.ID_RECIBO == _idRecibo && r.noLinea == _lineaRecibo);

                            // Union also drops duplicate rows, so a pair passed twice is checked
                            // only once.
                            _recibos = _recibos.Union(_rec);
                        }
                    }

                    foreach (var recibo in _recibos)
                    {
                        // The caller's entry is found again by the same (Id, Linea) pair, and its
                        // Saldo is compared with the stored VL_SALDO.
                        var reciboEntrante = recibos.FirstOrDefault(r => r.Id == recibo.ID_RECIBO && r.Linea == recibo.noLinea);
                        if (recibo.LG_ANULADO)
                        {
                            return false;
                        }
                        else if (recibo.VL_SALDO != reciboEntrante.Saldo)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the idRecibo of every unidades_recibo row linked to the movement, or an empty
        /// array when there are none.
        /// </summary>
        public int[] ObtenerRecibosMovimiento(string schema, int idMovimiento)
        {
            using (var entities = Modelo.ObtenerContexto(schema))
            {
                return entities.unidades_recibo.Where(u => u.idMovimiento == idMovimiento).Select(r => r.idRecibo).ToArray();
            }
        }

        /// <summary>
        /// Passes every argument unchanged to PruebaCobranza and returns its string result.
        /// </summary>
        public string GuardarCobranza(string schema, IList<TUnidadesCbtesParaCobranzas> cbtes, IList<LineaPago> lineasPago, decimal totalValores, decimal totalEfectivo, decimal totalPago, Boolean PagoCompensado, decimal totalACuenta, int idUsuario, int idCaja, int consorcio, string unidad, DateTime? fecha)
        {
            return PruebaCobranza(schema, cbtes, lineasPago, totalValores, totalEfectivo, totalPago, PagoCompensado, totalACuenta, idUsuario, idCaja, consorcio, unidad, fecha);
            
        }

        /// <summary>
        /// Each item is read as a 4-digit building code followed by a unit number. For example,
        /// "00120045" gives building 12 and unit 45, and unit 45 matches a NO_UNIDAD of "0045" once
        /// its leading zeros are trimmed. Items shorter than four characters or not numeric make
        /// Convert or Substring throw. The result pairs the archive id with one TMoroso per matched
        /// unit in an active building.
        /// </summary>
        public KeyValuePair<int, IList<TMoroso>> ObtenerUnidadesConSaldoDeArchivo(string schema, IList<string> unidades, archivos_cobranzas archivo)
        {
            var result = new List<TMoroso>();

            using (var contextoDatos = Modelo.ObtenerContexto(schema))
            {
                var idCon = -1;
                var listaUnidades = new List<ModeloDatos.unidades>();
                var consorcio = new ModeloDatos.consorcios();
                // The building row and its unit list are fetched only when the building code
                // changes from the previous item. Input grouped by building therefore costs one
                // pair of queries per building.
                foreach (var item in unidades)
                {

                        if (Convert.ToInt32(item.Substring(0, 4)) != idCon)
                        {
                            idCon = Convert.ToInt32(item.Substring(0, 4));
                            consorcio = contextoDatos.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == idCon);
                        if (consorcio != null)
                            if (consorcio.activo == true)
                                listaUnidades = contextoDatos.unidades.Where(u => u.CD_CONSORCIO == idCon).ToList();
                        }

                        // Units of a missing or inactive building are skipped. This check also
                        // keeps a unit list left over from an earlier building from being used.
                        if (consorcio != null)
                            if (consorcio.activo == true)
                            { 
                                    // Everything after the first four characters is the unit
                                    // number, compared as an integer string so zero padding on
                                    // either side doesn't matter.
                                    var numeroUnidad = Convert.ToInt32(item.Substring(4));

                                    if (listaUnidades.Count > 0)
                                    {
                                        var unidad = listaUnidades.FirstOrDefault(u => u.NO_UNIDAD.TrimStart('0') == numeroUnidad.ToString());


                                        // Saldo comes from SaldoAnteriorUnidad with tomorrow's
                                        // date as the cutoff, so movements dated today are
                                        // included.
                                        if (unidad != null)

                                            result.Add(new TMoroso
                                            {
                                                IdConsorcio = idCon,
                                                IdUnidad = unidad.ID_UNIDAD,
                                                NombreUnidad = string.Format("{0}-{1}{2}, {3}", unidad.NO_UNIDAD, unidad.DS_PISO, unidad.DS_LETRA, unidad.DS_LIQUIDACION_NOMBRE),
                                                Saldo = SaldoAnteriorUnidad(schema, unidad.ID_UNIDAD, DateTime.Now.AddDays(1)),
                                                NombreConsorcio = string.Format("{0} - {1}", consorcio.CD_CONSORCIO, consorcio.DS_CONSORCIO_NOMBRE)
                                            });
                                    }
                            }
                    }
                
                // A negative id marks an archive not yet stored. It is added and saved before
                // archivo.id is read for the result.
                if (archivo.id < 0)
                {

                    contextoDatos.archivos_cobranzas.Add(archivo);
                    contextoDatos.SaveChanges();
                }

                return new KeyValuePair<int, IList<TMoroso>>(archivo.id, result);
            }
        }

        /// <summary>
        /// Return codes of AnularCobranza, cast to int. Ok is 0, the two negative values report a
        /// duplicate annulment or an unexpected exception, and the positive values are refusals
        /// found while validating.
        /// </summary>
        private enum Anulacion
        {
            Ok = 0,
            IdAnulado = -2,
            Anulado = 1,
            DetalleAnulado = 2,
            OtroPeriodo = 3,
            AnticipoInsuficiente = 4,
            ChequeNoAnulable = 5,
            CajaInactiva = 6,
            ImposibleAnular = -1
        }

        /// <summary>
        /// Anular una cobranza
        /// </summary>
        /// <param name="schema">Esquema de la base de datos</param>
        /// <param name="idMovimiento">Movimiento de la cobranza a anular</param>
        /// <param name="idUsuario">Identificador del usuario</param>
        /// <param name="idCaja">Caja del movimiento de anulación</param>
        public int AnularCobranza(string schema, int idMovimiento, int idUsuario , int idCaja)
        {
            // The method returns one of the Anulacion codes.
            var result = 0;

            using (var contextoDatos = Modelo.ObtenerContexto(schema))
            {
                // The connection is opened explicitly so the transaction and all of the
                // SaveChanges calls below run on that same connection.
                contextoDatos.Database.Connection.Open();
                // Every change, including the SaveChanges calls made midway, is committed only at
                // the end. Each early return either rolls back or leaves the transaction to be
                // disposed without a commit.
                using (var trans = contextoDatos.Database.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // Comprobar estado del movimiento a anular
                        var mov = contextoDatos.movimientos.FirstOrDefault(m => m.id == idMovimiento);
                        
                        // An already annulled movement is refused before anything is changed. A
                        // missing movement throws here, which the catch turns into
                        // ImposibleAnular.
                        if (mov.anulado == true)
                        {
                            result = (int)Anulacion.Anulado;
                            return result;
                        }

                        var detallesMov = contextoDatos.movimientos_detalle.Where(d => d.idMovimiento == idMovimiento).ToList();
                        // The current period is taken from the first detail's building. A movement
                        // with no details throws here and ends in ImposibleAnular.
                        var periCon = ObtenerPeriodoActualConsorcio(schema, (int)detallesMov[0].idConsorcio);
                        // A collection can only be annulled while every one of its details is
                        // still active and all of them belong to the building's current period.
                        if (detallesMov.Any(det => det.anulado == true))
                        {
                            result = (int)Anulacion.DetalleAnulado;
                            return result;

                        }
                        else if (detallesMov.Any(det => det.idPeriodo != periCon.periodo))
                        {
                            result = (int)Anulacion.OtroPeriodo;
                            return result;

                        }
                        // The original cash values are loaded before any changes, so they can be
                        // copied onto the counter-movement later.
                        var valoresMov = contextoDatos.caja_movim_valores.Where(v => v.ID_MOVIM == idMovimiento).ToList();

                        // This flag is stored by the next SaveChanges and is undone if the
                        // transaction is rolled back.
                        mov.anulado = true;

                        // Crear el contracomprobante
                        var movimientoAnulacion = new ModeloDatos.movimientos
                        {
                            anulado = false,
                            descripcion = "Egreso por anulación de cobranza",
                            fecha = DateTime.Now,
                            fechaAlta = DateTime.Now,
                            idCaja = idCaja,
                            idDoc = -1,
                            idPeriodoCaja = DateTime.Now.ToString("yyyy-MM"),
                            idUsuario = idUsuario,
                            tipo = (int)TipoMovimiento.TipoCredito,
                            tipoDoc = -1000,
                            total = mov.total
                        };

                        contextoDatos.movimientos.Add(movimientoAnulacion);
                        // The counter-movement is saved here so its id can fill ID_MOVIM of the
                        // copied values and idContra of the annulment record below.
                        contextoDatos.SaveChanges();

                        // The receipt lines are loaded together with their receipts, so marking
                        // them annulled in the loop needs no further queries.
                        var recibos = contextoDatos.unidades_recibo.Include("unidades_recibos").Where(r => r.idMovimiento == mov.id).ToList();

                        // Each detail is reversed according to its aplicacionPago. For -10 it only
                        // verifies the advance. For -11 it gives back a receipt line's balance.
                        // For 8 it gives back an interest balance. For any other value it gives
                        // back a voucher's balance.
                        foreach (var det in detallesMov)
                        {
                            // Recibo
                            if (det.aplicacionPago == -10)
                            {
                                // For -10 nothing is restored. The annulment is refused when the
                                // line's advance exceeds its remaining balance in absolute value.
                                // Example: VL_ACUENTA -300 with VL_SALDO -100 gives 300 > 100, so
                                // the result is AnticipoInsuficiente.
                                var recibo = contextoDatos.unidades_recibos.FirstOrDefault(r => r.ID_RECIBO == det.idRecibo && r.noLinea == det.noLineaDetalle);
                                if (recibo != null)
                                {
                                    // Ratificar el saldo del anticipo actual sea de un importe suficiente para reconstruir la operación para anularla
                                    if (Math.Abs(recibo.VL_ACUENTA.GetValueOrDefault()) > Math.Abs(recibo.VL_SALDO.GetValueOrDefault()))
                                    {
                                        trans.Rollback();

                                        result = (int)Anulacion.AnticipoInsuficiente;
                                        return result;
                                    }
                                }
                            }
                            else if (det.aplicacionPago == -11)
                            {
                                // Here the receipt line is found through idCbteDetalle rather than
                                // idRecibo, and the detail's amount is added back to its balance.
                                var recibo = contextoDatos.unidades_recibos.FirstOrDefault(r => r.ID_RECIBO == det.idCbteDetalle && r.noLinea == det.noLineaDetalle);
                                if (recibo != null)
                                {
                                    recibo.VL_SALDO += det.importe; 
                                }
                            }
                            else if (det.aplicacionPago == 8)
                            {
                                // Interest rows are matched by voucher and by the period text kept
                                // in the detail's descripcion.
                                var interes = contextoDatos.intereses.FirstOrDefault(i => i.idCbte == det.idCbteDetalle && i.alPeriodo == det.descripcion);

                                if (interes != null)
                                {
                                    interes.saldo += det.importe;
                                }
                            }
                            else
                            {
                                // Any other application type returns the detail's amount to the
                                // paid voucher's balance.
                                var comprobante = contextoDatos.unidades_cbtes.FirstOrDefault(c => c.ID_CBTE == det.idCbteDetalle);
                                if (comprobante != null)
                                {
                                        comprobante.VL_SALDO += det.importe;
                                }
                            }

                            // All receipts of this movement for the detail's unit are marked
                            // annulled along with their lines. A unit with several details is
                            // simply marked again.
                            foreach (var recibo in recibos.Where(r => r.idUnidad == det.idUnidad))
                            {
                                foreach (var unidadRecibo in recibo.unidades_recibos)
                                {
                                    unidadRecibo.LG_ANULADO = true;
                                }

                                recibo.anulado = true;
                            }

                            // Each original detail is mirrored on the counter-movement with
                            // aplicacionPago -1 and the same amount, voucher, unit and period.
                            movimientoAnulacion.movimientos_detalle.Add(new ModeloDatos.movimientos_detalle
                            {
                                aplicacionPago = -1,
                                idCbteDetalle = det.idCbteDetalle,
                                idConcepto = det.idConcepto,
                                idConsorcio = det.idConsorcio,
                                idPeriodo = det.idPeriodo,
                                idProveedor = -1,
                                idRecibo = det.idRecibo,
                                idSubrubro = -1,
                                idUnidad = det.idUnidad,
                                idValor = det.idValor,
                                importe = det.importe,
                                noLineaDetalle = det.noLineaDetalle,
                                nroLinea = det.nroLinea
                            });
                                                        
                            // Marking the detail keeps the earlier "DetalleAnulado" check from
                            // accepting this movement again.
                            det.anulado = true;
                        }



                        // Adjustment rows of type TipoOtrosIngresosVarios point to the movement
                        // through both idCbteDetalle and idRecibo. They are detached by setting
                        // those fields to -1 and idConsorcio to -2, rather than being deleted.
                        var ajustes = contextoDatos.movimientos_detalle.Where(d => d.aplicacionPago == TipoAplicacion.TipoOtrosIngresosVarios && d.idCbteDetalle == mov.id && d.idRecibo == mov.id).ToList();
                        foreach (var ajuste in ajustes)
                        {
                            ajuste.idCbteDetalle = -1;
                            ajuste.idRecibo = -1;
                            ajuste.idConsorcio = -2;
                        }



                        // Copiar los valores del movimiento anulado y dejarlos en el movimiento de anulación
                        foreach (var valor in valoresMov)
                        {
                            // Each original value is copied onto the counter-movement with today's
                            // date as both the issue and due date.
                            var movValor = new ModeloDatos.caja_movim_valores
                            {
                                CD_BANCO = valor.CD_BANCO,
                                CD_VALOR = valor.CD_VALOR,
                                DS_TITULAR = valor.DS_TITULAR,
                                DT_EMISION = DateTime.Now,
                                DT_VENCE = DateTime.Now,
                                ID_CAJA = valor.ID_CAJA,
                                ID_MOVIM = movimientoAnulacion.id,
                                ID_VALOR = valor.ID_VALOR,
                                NO_VALOR = valor.NO_VALOR,
                                VL_IMPORTE = valor.VL_IMPORTE,
                                id_cheque = valor.id_cheque
                            };

                            // The bank account is copied only when it is positive, so the new row
                            // otherwise keeps its default.
                            if (valor.CD_BANCO_CUENTA > 0)
                                movValor.CD_BANCO_CUENTA = valor.CD_BANCO_CUENTA;

                            // A cheque can only be taken back while its state is P or R. It is
                            // then set to A.
                            if (valor.CD_VALOR == "CH")
                            {
                                var cheque = contextoDatos.caja_valores.SingleOrDefault(v => v.id == valor.id_cheque);
                                if (cheque != null && cheque.CD_VALOR_ESTADO != "P" && cheque.CD_VALOR_ESTADO != "R")
                                {
                                    trans.Rollback();

                                    result = (int)Anulacion.ChequeNoAnulable;
                                    return result;
                                }

                                cheque.CD_VALOR_ESTADO = "A";
                            }
                            else
                            {
                                // Cash with a nonzero amount needs its original cash box,
                                // valor.ID_CAJA rather than the idCaja parameter, to exist and be
                                // active.
                                if (valor.CD_VALOR == "EF" && valor.VL_IMPORTE != 0)
                                { 
                                    var caja = contextoDatos.cajas.SingleOrDefault(c => c.ID_CAJA == valor.ID_CAJA);
                                    if (caja == null || caja.activa == false)
                                    {
                                        trans.Rollback();

                                        result = (int)Anulacion.CajaInactiva;
                                        return result;
                                    }
                                }

                                else
                                {
                                    movValor.ID_VALOR = valor.ID_VALOR;
                                    // Values other than cash and cheques get the counter-movement
                                    // id as their number.
                                    movValor.NO_VALOR = movValor.ID_MOVIM;
                                }
                            }

                            contextoDatos.caja_movim_valores.Add(movValor);
                        }



                        // Crear el Registro de anulación
                        var anulacion = new ModeloDatos.anulaciones
                        {
                            descripcion = "Anulacion de Cobranza en edi: " + detallesMov[0].idConsorcio,
                            fecha = DateTime.Now,
                            idAnulado = mov.id,
                            idUsuario = idUsuario,
                            tipo = 0,
                            idContra = movimientoAnulacion.id
                        };

                        // The duplicate check on (tipo, idAnulado) runs inside the transaction,
                        // right before the insert. It returns IdAnulado and leaves no trace of the
                        // work already done.
                        if (contextoDatos.anulaciones.FirstOrDefault(a => a.tipo == anulacion.tipo && a.idAnulado == anulacion.idAnulado) != null)
                        {
                            trans.Rollback();
                            result = (int)Anulacion.IdAnulado;
                            return result;
                        }

                        contextoDatos.anulaciones.Add(anulacion);
                        contextoDatos.SaveChanges();

                        // Only this commit makes the balance restorations, flags and new rows
                        // permanent.
                        trans.Commit();
                        result = (int)Anulacion.Ok;
                    }
                    catch (Exception e)
                    {
                        // Any exception, including failed lookups above, rolls back everything, is
                        // logged, and is reported as ImposibleAnular.
                        trans.Rollback();
                        LogException(e);
                        result = (int)Anulacion.ImposibleAnular;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// When idConsorcio is zero or negative, every building returned by
        /// ObtenerConsorciosParaExpensas is processed; otherwise only the given one is. For each
        /// building it pairs negative voucher balances against positive ones per unit and saves the
        /// result as one compensated collection. It returns true when all buildings finish, and
        /// false on any exception.
        /// </summary>
        public bool AplicarSaldoNegativoUnidades(string schema, int idConsorcio, int idUsuario, int idCaja)
        {
            var result = false;
            try
            {
                 using (var contextoDatos = Modelo.ObtenerContexto(schema))
                {
                    var Consorcios = new List<ComboItem>();
                    if (idConsorcio <= 0)
                    {
                        Consorcios = ObtenerConsorciosParaExpensas(schema, false, true).ToList();
                    }
                    else
                    {
                        // An unknown idConsorcio makes Con null, so building the item throws and
                        // the method returns false.
                        var Con = contextoDatos.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == idConsorcio);
                        Consorcios.Add(new ComboItem
                        {
                            ID = Con.CD_CONSORCIO,
                            Nombre = $"{Con.CD_CONSORCIO}-{Con.DS_CONSORCIO_NOMBRE}"
                        });
                    }

                    // Buildings are processed one at a time, and each one's collection is saved
                    // before the next starts.
                    foreach (var cons in Consorcios)
                    {
                        
                        var cobranza = new List<TUnidadesCbtesParaCobranzas>();
                        // The payment lines stay empty and totalPago stays 0, because a
                        // compensated collection moves no money.
                        var Lineas = new LineasPago();
                        // These totals are declared per building but saldoAnticipos and
                        // totalaPagar are overwritten for each unit.
                        var saldoAnticipos = new decimal();
                        var totalPago = new decimal();
                        var totalaPagar = new decimal();
                        // Vouchers open as of today for the building are listed. Only units with
                        // at least one negative saldoSumado are examined below.
                        var cbtes = ComprobantesParaCobranzas(schema, cons.ID, "", DateTime.Today,false);
                        //  Devolucion de anticipos por unidad
                        // recorro las unidades de saldo neagativo 
                        foreach (var idUnidad in cbtes.Where(c => c.saldoSumado < 0).Select(c => c.ID_UNIDAD).Distinct())
                        {
                            // For each unit, the sum of all balances is compared with the sum of
                            // its negatives. When they are equal, the unit's positives add up to
                            // zero, there is nothing to offset, and it is skipped. Otherwise
                            // totalaPagar holds the sum of the positives.
                            var cbtesUnidad = cbtes.Where(c => c.ID_UNIDAD == idUnidad).ToList();

                            // guardo total de la unidad 
                            var saldoDeLaUnidad = cbtesUnidad.Sum(c => c.saldoSumado);
                            // guardo total de negativos
                            var totalNegativos = cbtesUnidad.Where(c => c.saldoSumado < 0).Sum(s => s.saldoSumado);

                            //si ambos dan iguales no se hace nada (no se devuelve, no se apica pago de anticipo posterior )
                            if (saldoDeLaUnidad == totalNegativos)
                                continue;

                            //en cualquier otro caso debo proseguir con la logica de aplicacion de anticipos 
                            totalaPagar = saldoDeLaUnidad - totalNegativos;

                            // Si el importe de la unidad es 0 (o lo que es lo mismo positivos = negativos) aplico la devolucion del anticipo desde el minimo hasta maximo 
                            if (saldoDeLaUnidad == 0)
                            {
                                // When the unit's balance is exactly zero, positives and negatives
                                // cancel, so every voucher is paid at its own balance. Example:
                                // +200 and -200 give aPagar 200 and -200.
                                foreach (var o in cbtesUnidad)
                                {
                                    o.aPagar = o.saldoSumado;
                                    cobranza.Add(o);
                                }
                                continue;
                            }
                            else if (saldoDeLaUnidad > 0)
                            {
                                // sigo con la logica de si la suma dio positivo 
                                saldoAnticipos = -totalNegativos;

                                // A positive unit balance means the credit, minus the negatives,
                                // is spent on the debts in list order. Example [-150, +100, +80]:
                                // the credit is 150. -150 is taken in full. +100 is below 150, so
                                // it is paid in full and the credit drops to 50. +80 is not below
                                // 50, so it gets aPagar 50 and the credit reaches 0.
                                foreach (var pendiente in cbtesUnidad)
                                {
                                    // si el saldo de una devolucion es menor a lo pendiente me aplica toda la devolucion del anticipo 
                                    if (pendiente.saldoSumado < saldoAnticipos)
                                    {
                                        pendiente.aPagar = pendiente.saldoSumado;
                                        cobranza.Add(pendiente);
                                        // Only positive vouchers use up the credit. The negative
                                        // ones being applied supply it.
                                        if(pendiente.saldoSumado > 0)
                                        saldoAnticipos -= pendiente.saldoSumado;
                                       
                                    }
                                    else if(saldoAnticipos > 0)
                                    {
                                        // si el saldo de una devolucion es mayor a lo pendiente me aplica parcial de la devolucion del anticipo 
                                        pendiente.aPagar = saldoAnticipos;
                                        // The voucher that exhausts the credit is paid only
                                        // partially, and the credit is set to zero so later
                                        // positive vouchers are skipped.
                                        cobranza.Add(pendiente);
                                        saldoAnticipos = 0;
                                    }

                                }

                                continue;
                            }
                            else if(saldoDeLaUnidad < 0)
                            { 
                                //devolucion de anticipos por saldo positivo 
                                //recorro las unidades aplicando la devolucion mientras si los positivos son menores o mayores
                                foreach (var o in cbtesUnidad)
                                {
                                    // A negative unit balance means the debts are fewer than the
                                    // credit. Positives are paid in full, and negatives are drawn
                                    // on only until the positives are covered.
                                    if (o.saldoSumado > 0)
                                    {
                                        o.aPagar = o.saldoSumado;
                                        cobranza.Add(o);
                                    }
                                    else
                                    {
                                        // totalaPagar starts as the sum of positives and shrinks
                                        // as negative vouchers absorb it. Example [+100, -60,
                                        // -80]: +100 is paid. -60 takes -60, leaving 40. -80 takes
                                        // only -40, leaving 0.
                                        if (totalaPagar > 0)
                                        {
                                            if (Math.Abs(o.saldoSumado) > totalaPagar) // saldoPositivo
                                            {
                                                o.aPagar = -totalaPagar;
                                                totalaPagar = 0;
                                            }
                                            else
                                            {
                                                o.aPagar = o.saldoSumado;
                                                totalaPagar += o.saldoSumado;
                                            }

                                            cobranza.Add(o);
                                        }
                                    }
                                }
                            }
                            
                        }
                        
                        // GuardarCobranza is called only when at least one voucher got an amount,
                        // with PagoCompensado true and zero money totals. Its returned string is
                        // not used.
                        if (cobranza.Count != 0)
                        {
                            GuardarCobranza(schema, cobranza, Lineas, 0, 0, totalPago, true, 0, idUsuario, idCaja, cons.ID, "", null);
                        }
                    }
                    result = true;
                }
            }
            catch (Exception e)
            {
               // Exceptions are swallowed and reported only as false. Buildings already processed
               // before the failure are not undone by this method.
               return result;
            }


            return result;
        }

        
    }
}
