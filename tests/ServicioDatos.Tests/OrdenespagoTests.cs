/*
 * Drives a supplier payment order from creation to payment against one voucher line with a 400
 * balance, inserted straight into the tables. The constructor runs the shared DatosT4 setup before
 * the test. The order id read back after generation ties the listing, detail and payment calls
 * together. Paying is what moves the order's state, and the final call depends on that.
 */
using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class OrdenespagoTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public OrdenespagoTests(Servicio s) { this.s = s; DatosT4.CajaConsorcioYProveedor(s); }

        [Fact]
        public void GenerarOrdenYAplicarlaAlPagar()
        {
            s.Sql(@"INSERT INTO proveed_cbtes (""ID_CBTE"", ""CD_PROVEEDOR"") VALUES (30, 1);
                    INSERT INTO proveed_cbtes_detalle (""ID_CBTE"", ""NO_LINEA"", ""CD_CONSORCIO"", ""CD_PROVEED_DETALLE"", ""CD_LIQUIDA_SUBRUBRO"", ""VL_IMPORTE"", ""VL_SALDO"") VALUES (30, 0, 1, 1, 12, 400, 400)");
            var dets = new[] { new { ID_CBTE = 30, NO_LINEA = 0, CD_CONSORCIO = 1, CD_PROVEED_DETALLE = 1, CD_LIQUIDA_SUBRUBRO = 12, ID_UNIDAD = "00-000", fecha = DateTime.Today, VL_SALDO = 400m, pagar = 400m, tipoPago = 1 } };
            var lineasPago = new[] { new { CodigoValor = "EF", MontoValor = 400m, VencimientoValor = DateTime.Today } };

            // Values of 300 against 400 to pay make generation fail; the same call with 400
            // succeeds.
            Assert.False((bool)s.Llamar("GenerarOrdenPago", new { schema = s.Esquema, dets, lineasPago, totalValores = 300m, chbACuenta = false, idCaja = 1, idUsuario = 1, _totalAPagar = 400m, idProveedor = 1 }));
            Assert.True((bool)s.Llamar("GenerarOrdenPago", new { schema = s.Esquema, dets, lineasPago, totalValores = 400m, chbACuenta = false, idCaja = 1, idUsuario = 1, _totalAPagar = 400m, idProveedor = 1 }));
            // Read as the last order of user 1, which is the one the previous call generated.
            var idOrden = (int)s.Llamar("ObtenerIdUltimaOrdenPago", new { schema = s.Esquema, idUsuario = 1 });
            Assert.Equal(400m, (decimal)s.Llamar("OrdenPagoObtenerComprobantes", new { schema = s.Esquema, idOrden }).Single()["importe"]);
            // The titular matches the name that the supplier tests also expect for supplier 1
            // after the same setup.
            Assert.Equal("Limpieza Total", (string)s.Llamar("OrdenPagoObtenerValores", new { schema = s.Esquema, idOrden }).Single()["titular"]);
            Assert.Equal(idOrden, (int)s.Llamar("ObtenerOrdenesPago", new { schema = s.Esquema, idProveedor = 1, idUsuario = -1, idBancoCuenta = -1, altaDesde = DateTime.Today,
                altaHasta = DateTime.Today, mostrarAnuladas = false, mostrarPagadas = false }).Single()["IdOrden"]);

            // Passing idOrden pays through the existing order, and Item1 is positive on success.
            Assert.True((int)s.Llamar("PagarComprobante", new { schema = s.Esquema, dets, lineasPago, totalValores = 400m, chbACuenta = false, idCaja = 1, idUsuario = 1, _totalAPagar = 400m, idProveedor = 1, idOrden })["Item1"] > 0);
            // After the payment the order's state is 1, so the next move, which expects state 0,
            // is refused.
            Assert.Equal(1, (int)s.Llamar("ObtenerOrdenPago", new { schema = s.Esquema, idOrden })["estado"]);
            // An order is only moved from the state the caller saw
            Assert.False((bool)s.Llamar("EstablecerEstadoOrdenPago", new { schema = s.Esquema, idOrden, viejoEstado = 0, nuevoEstado = -4, idUsuario = 1 }));
        }
    }
}
