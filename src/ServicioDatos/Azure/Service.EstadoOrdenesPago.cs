/*
 * Recalculates each payment order's voucher total and on-account balance. Orders still in the
 * NOAPLICADA state are marked expired, overdrawn or missing cheque values. One database context
 * serves the whole list, and the caja_valores rows in state P or R are loaded once and reused for
 * every order. Each state change passes the old and new state to EstablecerEstadoOrdenPago, then
 * writes the new value to the in-memory order. The input list is updated in place and returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Validation;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Transactions;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using EFExtensions;
using Microsoft.ApplicationInsights;
using Newtonsoft.Json;
using ServicioDatos.Azure.Code;
using System.Runtime.Remoting.Contexts;
using ModeloDatos;
using NLog;
using Npgsql;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        /// <summary>
        /// Orders are handled in list order; an empty list comes back unchanged once the cash
        /// values have been loaded.
        /// </summary>
        private IList<TOrdenPago> ActualizarEstadoYSaldoOrdenesPago(string schema, IList<TOrdenPago> ordenesPago)
        {
            using (ModeloDatosContext modelo = Modelo.ObtenerContexto(schema))
            {
                // Materialised once so the values check near the end of the loop compares against
                // memory for every order.
                List<caja_valores> cajaValores = modelo.caja_valores.Where(val => val.CD_VALOR_ESTADO == "P" || val.CD_VALOR_ESTADO == "R").ToList();

                foreach (var orden in ordenesPago)
                {
                    {
                        var comprobantesOrden = modelo.ordenes_comprobantes.Where(c => c.id_orden == orden.IdOrden);

                        // With no linked vouchers, TotalComprobantes keeps whatever value the
                        // order arrived with instead of being reset to zero.
                        if (comprobantesOrden.Count() > 0)
                            orden.TotalComprobantes = comprobantesOrden.Sum(c => c.importe);

                        // Example: TotalPago 1000 with vouchers summing 800 gives ACuenta 200.
                        orden.ACuenta = orden.TotalPago - orden.TotalComprobantes;

                        //Verificar que no estén anuladas ni aplicadas
                        if (orden.Estado == (int)EOrden.NOAPLICADA)
                        {
                            ordenes ordencom = modelo.ordenes.FirstOrDefault(o => o.id == orden.IdOrden);


                            //Verificar que NO esté vencida   30 días
                            if (DateTime.Today - orden.FechaActivacion > TimeSpan.FromDays(30))
                            {

                                // Expiry needs strictly more than 30 days: activated 31 days
                                // before today gives -5, exactly 30 days does not. Because the new
                                // state is negative, the values check below is skipped.
                                EstablecerEstadoOrdenPago(schema, orden.IdOrden, orden.Estado, -5, -1);
                                orden.Estado = -5;

                            }
                            else //CALCULAR Total en Comprobantes (si el total de comprobantes > que el aCuenta => Esta Sobregirado )
                            {
                                var comprobantes = modelo.ordenes_comprobantes.Where(c => c.id_orden == orden.IdOrden).ToList();

                                foreach (var cbte in comprobantes)
                                {
                                    if (cbte.tipo_cbte != (short)TNegocio.TIPO_COMPROBANTE.Orden_de_Pago)
                                    {
                                        // Matched on voucher id and line number; that line's saldo
                                        // is compared with the amount this order applies to it.
                                        var detalleCbte = modelo.proveed_cbtes_detalle.FirstOrDefault(c => c.ID_CBTE == cbte.id_cbte && c.NO_LINEA == cbte.linea_cbte);

                                        // A factura is flagged when its remaining saldo is below
                                        // the applied amount, and a nota de crédito when its saldo
                                        // is above it. The first such voucher sets -2 and ends the
                                        // scan.
                                        if ((cbte.tipo_cbte == (int)TNegocio.TIPO_COMPROBANTE.Factura && detalleCbte.VL_SALDO < cbte.importe)
                                            || (cbte.tipo_cbte == (int)TNegocio.TIPO_COMPROBANTE.Nota_de_Crédito && detalleCbte.VL_SALDO > cbte.importe))
                                        {
                                            EstablecerEstadoOrdenPago(schema, orden.IdOrden, orden.Estado, -2, -1);
                                            orden.Estado = -2;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        //Es Orden de Pago
                                        proveed_opago opago = modelo.proveed_opago.FirstOrDefault(p => p.id == cbte.id_cbte);

                                        // When the voucher is itself a payment order, an aCuenta
                                        // above the amount applied here also counts as overdrawn.
                                        if (opago.aCuenta > cbte.importe) // Sobregiro en la Orden de Pago
                                        {
                                            EstablecerEstadoOrdenPago(schema, orden.IdOrden, orden.Estado, -2, -1);
                                            orden.Estado = -2;
                                            break;
                                        }

                                    }
                                }
                            }
                            //(CALCULAR TOTAL EN VALORES) 
                            if (orden.Estado >=0 && modelo.ordenes_valores.Where(v => v.id_orden == orden.IdOrden && v.id_valor.StartsWith("EC-")).ToList().
                                         Any(valor => cajaValores.FirstOrDefault(v => v.ID_VALOR == valor.id_valor.Replace("EC", "CH") && v.id == valor.id_banco_cuenta) == null))
                            {
                                // Reached only while the state is not negative, so orders already
                                // set to -5 or -2 skip this check. Each value whose id starts with
                                // "EC-" needs a cash row whose id equals the value id with every
                                // "EC" replaced by "CH" (e.g. "EC-12" becomes "CH-12") and whose
                                // id equals the value's bank account id; a single unmatched value
                                // sets -3.
                                EstablecerEstadoOrdenPago(schema, orden.IdOrden, orden.Estado, -3, -1);
                                orden.Estado = -3;
                            }


                        }
                    }
                }

                // Returns the same list instance as the argument, with totals and states changed
                // on its elements.
                return ordenesPago;
            }
        }
    }
}
