/*
 * Reads payment-order details through a data context opened per schema. DetallesOrdenPago builds
 * one TPagoProveedor per voucher linked to an order. A second pass fills in descriptions, totals
 * and account names, and a "Pago a Cuenta" row is added at the front when the applied amounts fall
 * short of the order total. ValoresEnOrdenPago lists the order's payment instruments, taking the
 * bank and type from the dash-separated value id. ObtenerIdUltimaOrdenPago returns the highest
 * order id a user created. Each method opens and disposes its own context, so calls share no
 * state.
 */
using ModeloDatos;
using System;
using System.Collections.Generic;
using System.Linq;
using Tipos;

namespace ServicioDatos.Azure
{

    public partial class Service
    {
        public IList<TPagoProveedor> DetallesOrdenPago(string schema, int idOrden)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                // The order with idOrden is expected to exist, because fecha_alta is read straight
                // off the lookup result; this date is used only by the inserted on-account row.
                var fechaOrden = contexto.ordenes.FirstOrDefault(o => o.id == idOrden).fecha_alta;

                // Obtengo los comprobantes de la orden...
                var comprobantesOrden = from ordencbte in contexto.ordenes_comprobantes
                                        where ordencbte.id_orden == idOrden
                                        select new TPagoProveedor()
                                        {
                                            // Vouchers of type Orden_de_Pago get -1 for consortium
                                            // and account. Other vouchers take both from the
                                            // detail line that matches the voucher id and line
                                            // number. The -1 in IdCuenta is the marker that the
                                            // loop below tests.
                                            IdComprobante = ordencbte.id_cbte,
                                            LineaComprobante = ordencbte.linea_cbte,
                                            IdRecibo = -1,
                                            IdValor = -1,
                                            IdConsorcio = (ordencbte.tipo_cbte == (short)TNegocio.TIPO_COMPROBANTE.Orden_de_Pago ? -1 : (int)contexto.proveed_cbtes_detalle.FirstOrDefault
                                                (c => c.ID_CBTE == ordencbte.id_cbte && c.NO_LINEA == ordencbte.linea_cbte).CD_CONSORCIO),
                                            IdCuenta = (ordencbte.tipo_cbte == (short)TNegocio.TIPO_COMPROBANTE.Orden_de_Pago ? -1 : (int)contexto.proveed_cbtes_detalle.FirstOrDefault
                                                (d => d.ID_CBTE == ordencbte.id_cbte && d.NO_LINEA == ordencbte.linea_cbte).CD_LIQUIDA_SUBRUBRO),
                                            Pago = ordencbte.importe,
                                            NombreCuenta = "",
                                            Total = 0,
                                            SaldoActual = 0,
                                            Descripcion = (ordencbte.tipo_cbte == (short)TNegocio.TIPO_COMPROBANTE.Orden_de_Pago ? "Aplicación de Pago a Cuenta" : ""),
                                            SaldoAnterior = ordencbte.saldo_cbte,
                                            Fecha = contexto.ordenes.FirstOrDefault(o => o.id == idOrden).fecha_alta
                                        };

                // The query runs here. The loop can then issue further queries and change the
                // items in memory.
                List<TPagoProveedor> listaComprobantes = comprobantesOrden.ToList();

                // ...y luego completo cada item de la lista.
                foreach (TPagoProveedor pago in listaComprobantes)
                {
                    // A -1 account means an applied payment voucher. Its Total comes from the
                    // proveed_opago row whose id equals the voucher id.
                    if (pago.IdCuenta == -1)
                    {
                        // Si los comprobantes no son de fondos propios entonces son pagos a cuenta.
                        proveed_opago opago = contexto.proveed_opago.FirstOrDefault(p => p.id == pago.IdComprobante);
                        pago.Total = opago.total;
                    }
                    else
                    {
                        // Stays empty when no consortium row matches, so the description then
                        // starts with the detail text.
                        string NombreConsorcio = "";
                        proveed_cbtes_detalle proveed_cbtes_detalle = contexto.proveed_cbtes_detalle.FirstOrDefault
                                        (c => c.ID_CBTE == pago.IdComprobante && c.NO_LINEA == pago.LineaComprobante);

                        consorcios consorcio = contexto.consorcios.FirstOrDefault
                                        (c => c.CD_CONSORCIO == pago.IdConsorcio);

                        if (consorcio != null)
                        {
                            // For example, consortium 12 with the name "Torre Sur" gives the
                            // prefix "12-Torre Sur: ".
                            NombreConsorcio = string.Format("{0}-{1}: ", consorcio.CD_CONSORCIO, consorcio.DS_CONSORCIO_NOMBRE);
                        }

                        // Produces "prefix detail - number", replacing the empty description set
                        // in the query.
                        pago.Descripcion = string.Format("{0}{1} - {2}", NombreConsorcio, proveed_cbtes_detalle.DS_CBTE_DETALLE, proveed_cbtes_detalle.NO_CBTE_DETALLE);

                        // VL_IMPORTE is nullable and is unwrapped with Value, so the detail line
                        // needs an amount.
                        pago.Total = proveed_cbtes_detalle.VL_IMPORTE.Value;
                        cuentas cuenta = contexto.cuentas.FirstOrDefault(c => c.CD_LIQUIDA_SUBRUBRO == pago.IdCuenta);
                        pago.NombreCuenta = cuenta.DS_LIQUIDA_SUBRUBRO;
                    }
                }

                //Sumo al total del conjunto el pago a cuenta
                decimal TotalOrden = contexto.ordenes.FirstOrDefault(v => v.id == idOrden).total;
                // Pago holds each voucher's applied importe, so this is the amount the vouchers
                // cover.
                decimal TotalPagos = listaComprobantes.Sum(p => p.Pago);

                // This is negative when the vouchers cover less than the order. For example, an
                // order total of 1000 with 800 applied gives -200, so the inserted row gets Pago
                // 200, Total -200 and SaldoActual -200.
                decimal PagoACuenta = TotalPagos - TotalOrden;
                if (TotalPagos < TotalOrden)
                {
                    // Inserted at index 0 so the on-account row comes first. No row is added when
                    // the vouchers cover the order total or more.
                    listaComprobantes.Insert(0, new TPagoProveedor()
                    {
                        IdComprobante = -1,
                        LineaComprobante = -1,
                        IdRecibo = -1,
                        IdValor = -1,
                        IdConsorcio = -1,
                        IdCuenta = -1,
                        Pago = -(PagoACuenta),
                        NombreCuenta = "",
                        Total = PagoACuenta,
                        SaldoActual = PagoACuenta,
                        Descripcion = "Pago a Cuenta",
                        SaldoAnterior = 0,
                        Fecha = fechaOrden
                    });
                }

                return listaComprobantes;

            }
        }

        /// <summary>
        /// Returns the order's payment values, with Banco and Tipo filled in from the parts of each
        /// value id.
        /// </summary>
        public IList<ValorConBanco> ValoresEnOrdenPago(string schema, int idOrden)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                List<ValorConBanco> listaValores = (from valor in contexto.ordenes_valores
                                                    where valor.id_orden == idOrden
                                                    select new ValorConBanco()
                                                    {
                                                        // Numero carries the bank account id, which is used
                                                        // below to look up the account name.
                                                        Id = valor.id_valor,
                                                        Numero = valor.id_banco_cuenta,
                                                        Banco = "",
                                                        Tipo = "",
                                                        Importe = valor.importe,
                                                        Titular = valor.titular
                                                    }).ToList();
                foreach (ValorConBanco valor in listaValores)
                {
                    // The value id is read as dash-separated parts: part 0 is the type code and
                    // part 1 is the bank code. A bank code of "000" leaves Banco empty.
                    var _banco = valor.Id.Split('-')[1];
                    // The account name is appended after "; " only when the type is not "EC" and
                    // the account number is positive. For example, "BD-011-..." with Numero 5
                    // gives "BankName; AccountName".
                    if (_banco != "000")
                        valor.Banco = contexto.bancos.FirstOrDefault(b => b.CD_BANCO == _banco).DS_BANCO_NOMBRE
                            + ((valor.Id.Split('-')[0] != "EC" && valor.Numero != null && valor.Numero > 0) ? "; " + contexto.bancos_cuentas.FirstOrDefault(c => c.CD_BANCO_CUENTA == valor.Numero).DS_BANCO_CUENTA_NOMBRE : "");

                    // Maps the type prefix to a label. Any prefix not listed leaves Tipo as the
                    // empty string.
                    switch (valor.Id.Split('-')[0])
                    {
                        case "EF":
                            valor.Tipo = "Efectivo";
                            break;
                        case "EC":
                            valor.Tipo = "Cheque";
                            break;
                        case "BD":
                            valor.Tipo = "Depósito";
                            break;
                        case "CH":
                            valor.Tipo = "Transferencia";
                            break;
                        case "MB":
                            valor.Tipo = "Mov. banc.";
                            break;
                    }
                }
                return listaValores;
            }
        }
        /// <summary>
        /// Takes the maximum id among the orders this user created. When the user has none, Max
        /// over the empty set throws rather than returning zero.
        /// </summary>
        public int ObtenerIdUltimaOrdenPago(string schema, int idUsuario)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                return contexto.ordenes.Where(o => o.id_usuario_alta == idUsuario).Max(o => o.id);
            }
        }
    }
}
