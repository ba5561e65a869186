using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using AdministracionGlobal.Ayudantes;
using ModeloDatos;

namespace ServicioDatos.Azure
{
    public partial class Service
    {
        #region Métodos Ordenes de Pago
        /// <summary>
        /// Genera una orden de pago (estado NOAPLICADA) con los comprobantes a pagar y los valores con que se pagarán;
        /// PagarComprobante la aplica después (con su idOrden, que ObtenerIdUltimaOrdenPago devuelve al usuario).
        /// Devuelve false si los valores no cubren el total a pagar o si falla la grabación.
        /// </summary>
        public bool GenerarOrdenPago(string schema, IList<TDetalleComprobanteProveedor> dets, IList<LineaPago> lineasPago, decimal totalValores,
            bool chbACuenta, Int16 idCaja, int idUsuario, decimal _totalAPagar, Int32 idProveedor)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            if (Math.Round(totalValores, 2) < Math.Round(_totalAPagar, 2))
            {
                return false;
            }

            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                contexto.Database.Connection.Open();
                using (var transaccion = contexto.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        var orden = new ordenes
                        {
                            estado = (short)EOrden.NOAPLICADA,
                            fecha_alta = DateTime.Now,
                            id_usuario_alta = idUsuario,
                            total = totalValores
                        };
                        contexto.ordenes.Add(orden);
                        contexto.SaveChanges();

                        // Un pago a cuenta no lleva comprobantes: todo el importe queda a cuenta del proveedor.
                        if (!chbACuenta && dets != null)
                        {
                            foreach (var det in dets)
                            {
                                contexto.ordenes_comprobantes.Add(new ordenes_comprobantes
                                {
                                    id_orden = orden.id,
                                    tipo_cbte = (short)det.tipoPago,
                                    id_cbte = det.ID_CBTE,
                                    linea_cbte = (short)det.NO_LINEA,
                                    importe = det.pagar,
                                    saldo_cbte = det.VL_SALDO
                                });
                            }
                        }

                        if (lineasPago != null)
                        {
                            var nombreProveedor = contexto.proveed.Where(p => p.CD_PROVEEDOR == idProveedor).Select(p => p.DS_PROVEED_NOMBRE).FirstOrDefault();
                            int nroLinea = 0;
                            foreach (var lp in lineasPago)
                            {
                                nroLinea++;
                                int numero;
                                Int32.TryParse(lp.NumeroValor, out numero);
                                string cdBanco = lp.CodigoValor == "EF" ? "000" : (lp.DatosValor != null ? lp.DatosValor.CodigoBanco : lp.CodigoBanco) ?? "000";
                                // Los valores sin número se numeran por línea, para que la clave (orden, valor) no se repita.
                                string idValor = !string.IsNullOrEmpty(lp.IdValor) ? lp.IdValor
                                    : lp.CodigoValor + "-" + cdBanco + "-" + (numero != 0 ? numero.ToString() : nroLinea.ToString("00000000"));
                                contexto.ordenes_valores.Add(new ordenes_valores
                                {
                                    id_orden = orden.id,
                                    id_valor = idValor,
                                    // Para un cheque en cartera (EC) se guarda el id del cheque (caja_valores.id), como lo busca ActualizarEstadoYSaldoOrdenesPago.
                                    id_banco_cuenta = lp.CodigoValor == "EC" ? lp.IdCheque : (lp.DatosValor != null ? (int)lp.DatosValor.CodigoBancoCuenta : -1),
                                    importe = lp.MontoValor,
                                    titular = !string.IsNullOrEmpty(lp.TitularValor) ? lp.TitularValor : nombreProveedor
                                });
                            }
                        }

                        contexto.SaveChanges();
                        transaccion.Commit();
                        return true;
                    }
                    catch
                    {
                        transaccion.Rollback();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Listado de órdenes de pago con sus totales y su estado actualizado (vencida, sobregirada o sin valores).
        /// -1 en idProveedor, idUsuario o idBancoCuenta es Todos. El proveedor de una orden es el de sus comprobantes.
        /// Sin mostrarAnuladas quedan fuera las de estado negativo; sin mostrarPagadas, las aplicadas y pagadas parcialmente.
        /// </summary>
        public IList<TOrdenPago> ObtenerOrdenesPago(string schema, int idProveedor, int idUsuario, int idBancoCuenta, DateTime altaDesde,
            DateTime altaHasta, bool mostrarAnuladas, bool mostrarPagadas)
        {
            List<TOrdenPago> ordenesPago;
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                var desde = altaDesde.Date;
                var hasta = altaHasta.Date == DateTime.MaxValue.Date ? DateTime.MaxValue : altaHasta.Date.AddDays(1);
                var ordenes = contexto.ordenes.Where(o => o.fecha_alta >= desde && o.fecha_alta < hasta);

                if (idUsuario > -1)
                    ordenes = ordenes.Where(o => o.id_usuario_alta == idUsuario);

                if (idBancoCuenta > -1)
                    ordenes = ordenes.Where(o => contexto.ordenes_valores.Any(v => v.id_orden == o.id && v.id_banco_cuenta == idBancoCuenta));

                if (idProveedor > -1)
                    ordenes = ordenes.Where(o => contexto.ordenes_comprobantes.Any(c => c.id_orden == o.id &&
                        (c.tipo_cbte == (short)TNegocio.TIPO_COMPROBANTE.Orden_de_Pago
                            ? contexto.proveed_opago.Any(p => p.id == c.id_cbte && p.idProveedor == idProveedor)
                            : contexto.proveed_cbtes.Any(p => p.ID_CBTE == c.id_cbte && p.CD_PROVEEDOR == idProveedor))));

                if (!mostrarAnuladas)
                    ordenes = ordenes.Where(o => o.estado >= 0);

                if (!mostrarPagadas)
                    ordenes = ordenes.Where(o => o.estado != (short)EOrden.APLICADA && o.estado != (short)EOrden.PAGADAPAR);

                ordenesPago = ordenes.OrderByDescending(o => o.id).Select(o => new TOrdenPago
                {
                    IdOrden = o.id,
                    FechaActivacion = o.fecha_alta,
                    Estado = o.estado,
                    TotalPago = o.total,
                    TotalComprobantes = 0,
                    ACuenta = 0
                }).ToList();
            }

            ActualizarEstadoYSaldoOrdenesPago(schema, ordenesPago);

            // Las que acaban de vencer o quedar sobregiradas pasan a estado negativo.
            return mostrarAnuladas ? ordenesPago : ordenesPago.Where(o => o.Estado >= 0).ToList();
        }

        /// <summary>
        /// Cambia el estado de una orden solo si todavía está en viejoEstado; devuelve si lo cambió.
        /// </summary>
        public bool EstablecerEstadoOrdenPago(string schema, int idOrden, int viejoEstado, int nuevoEstado, int idUsuario)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                var orden = contexto.ordenes.FirstOrDefault(o => o.id == idOrden);
                if (orden == null || orden.estado != viejoEstado)
                {
                    return false;
                }

                orden.estado = (short)nuevoEstado;
                orden.id_usuario_aplicacion = idUsuario;
                orden.fecha_aplicacion = DateTime.Now;
                contexto.SaveChanges();
                return true;
            }
        }
        #endregion
    }
}
