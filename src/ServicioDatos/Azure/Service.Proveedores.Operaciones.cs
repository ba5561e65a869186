/*
 * Builds, for one cash movement, one payment line per detail row of the supplier payment orders
 * tied to that movement. It loads the orders, then their detail rows, and fills each line with
 * defaults. It then completes the line according to the detail's payment type. For types 1 and 13
 * it reads the voucher line, the consortium, the amount paid earlier and the account name. Type 12
 * and type 2 are on-account cases. Every detail of types 1, 12 and 13 runs extra queries of its
 * own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModeloDatos;

namespace ServicioDatos.Azure
{
    public partial class Service
    {
        /// <summary>
        /// Detalle de lo pagado a proveedores en un movimiento de caja: una línea por cada detalle de sus órdenes de pago
        /// (proveed_opago_detalles), con el comprobante, la cuenta, el importe pagado y el saldo del comprobante antes y después del pago.
        /// </summary>
        public IList<TPagoProveedor> DetallesPagoProveedor(string schema, int idMovimiento)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                // The orders are materialized so that their ids become a list that the next query
                // turns into an IN filter. With no orders, no details match and the result is an
                // empty list.
                var opagos = contexto.proveed_opago.Where(o => o.idMovimiento == idMovimiento).ToList();
                var idsOpago = opagos.Select(o => o.id).ToList();
                // Ordering by order and then by line keeps each order's lines together and in
                // entry sequence.
                var detalles = contexto.proveed_opago_detalles.Where(d => idsOpago.Contains(d.idOpago))
                    .OrderBy(d => d.idOpago).ThenBy(d => d.linea).ToList();

                var lista = new List<TPagoProveedor>();
                foreach (var detalle in detalles)
                {
                    // These defaults are what a detail of any other payment type returns as is.
                    // They are also what a type 1 or 13 detail returns when its voucher line is
                    // missing: only Pago is set, and Total and both balances stay 0.
                    var pago = new TPagoProveedor
                    {
                        IdComprobante = detalle.idCbte,
                        LineaComprobante = detalle.lineaCbte,
                        IdRecibo = detalle.idOpago,
                        IdValor = -1,
                        IdConsorcio = -1,
                        IdCuenta = detalle.idSubrubro ?? -1,
                        NombreCuenta = "",
                        Descripcion = "",
                        Fecha = detalle.fecha,
                        Pago = detalle.importe,
                        Total = 0,
                        SaldoAnterior = 0,
                        SaldoActual = 0
                    };

                    if (detalle.tipoPago == 1 || detalle.tipoPago == 13)
                    {
                        // Factura (1) o nota de crédito aplicada (13): el saldo anterior descuenta lo pagado en órdenes anteriores no anuladas.
                        var cbteDetalle = contexto.proveed_cbtes_detalle.FirstOrDefault(c => c.ID_CBTE == detalle.idCbte && c.NO_LINEA == detalle.lineaCbte);
                        if (cbteDetalle != null)
                        {
                            var idOpago = detalle.idOpago;
                            var idCbte = detalle.idCbte;
                            var lineaCbte = detalle.lineaCbte;
                            // The cast to decimal? makes Sum over no rows return null, which
                            // becomes 0 instead of throwing. Only lower-id, non-annulled orders
                            // count. Example: Total 1000, earlier orders paid 300, this one pays
                            // 200, so SaldoAnterior is 700 and SaldoActual is 500.
                            var pagadoAntes = (from d in contexto.proveed_opago_detalles
                                               join o in contexto.proveed_opago on d.idOpago equals o.id
                                               where d.idCbte == idCbte && d.lineaCbte == lineaCbte && (d.tipoPago == 1 || d.tipoPago == 13)
                                                   && d.idOpago < idOpago && !o.anulado
                                               select (decimal?)d.importe).Sum() ?? 0;

                            var idConsorcio = cbteDetalle.CD_CONSORCIO ?? -1;
                            var consorcio = contexto.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == idConsorcio);
                            pago.IdConsorcio = idConsorcio;
                            // The voucher line's account takes precedence over the one on the
                            // payment detail, when it has one.
                            pago.IdCuenta = cbteDetalle.CD_LIQUIDA_SUBRUBRO ?? pago.IdCuenta;
                            pago.Descripcion = string.Format("{0}{1} - {2}", consorcio != null ? string.Format("{0}-{1}: ", consorcio.CD_CONSORCIO, consorcio.DS_CONSORCIO_NOMBRE) : "",
                                cbteDetalle.DS_CBTE_DETALLE, cbteDetalle.NO_CBTE_DETALLE);
                            pago.Total = cbteDetalle.VL_IMPORTE ?? 0;
                            pago.SaldoAnterior = pago.Total - pagadoAntes;
                            pago.SaldoActual = pago.SaldoAnterior - pago.Pago;

                            var idCuenta = pago.IdCuenta;
                            // When both exist, the consortium's own account row sorts above the
                            // shared row with idConsorcio -1, so the consortium-specific name
                            // wins.
                            var cuenta = contexto.cuentas.Where(c => c.CD_LIQUIDA_SUBRUBRO == idCuenta && (c.idConsorcio == idConsorcio || c.idConsorcio == -1))
                                .OrderByDescending(c => c.idConsorcio).FirstOrDefault();
                            pago.NombreCuenta = cuenta != null ? cuenta.DS_LIQUIDA_SUBRUBRO : "";
                        }
                    }
                    else if (detalle.tipoPago == 12)
                    {
                        // Aplicación de un pago a cuenta anterior: el comprobante es esa orden de pago.
                        var aCuenta = contexto.proveed_opago.FirstOrDefault(o => o.id == detalle.idCbte);
                        pago.IdCuenta = -1;
                        pago.Descripcion = "Aplicación de Pago a Cuenta";
                        if (aCuenta != null)
                        {
                            pago.Total = aCuenta.total;
                            // SaldoActual shows what is still left on account in that earlier
                            // order. Pago keeps the detail amount.
                            pago.SaldoActual = aCuenta.aCuenta;
                        }
                    }
                    else if (detalle.tipoPago == 2)
                    {
                        // Pago a cuenta (o vuelto que queda a cuenta): se guarda en negativo.
                        pago.IdCuenta = -1;
                        pago.Descripcion = "Pago a Cuenta";
                        // Pago is negative here, while Total and SaldoActual stay positive.
                        pago.Pago = -detalle.importe;
                        pago.Total = detalle.importe;
                        pago.SaldoActual = detalle.importe;
                    }

                    lista.Add(pago);
                }
                return lista;
            }
        }
    }
}
