using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class ProveedcbtesTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public ProveedcbtesTests(Servicio s) { this.s = s; DatosT4.CajaConsorcioYProveedor(s); }

        int Comprobante(decimal importe) => (int)s.Llamar("GuardarComprobante", new { schema = s.Esquema, idProveedor = 1, emision = DateTime.Today, vence = DateTime.Today.AddDays(10), idUsuario = 1,
            lineas = new[] { new { Numero = "A-0001", IdConsorcio = 1, IdUnidad = "00-000", IdSubrubro = 12, Detalle = "Limpieza mayo", Periodo = "2024-05", Importe = importe,
                                   Emision = DateTime.Today, Vencimiento = DateTime.Today.AddDays(10) } } })["ID_CBTE"];

        [Fact]
        public void GuardarComprobanteYVerSuSaldo()
        {
            var id = Comprobante(300m);
            Assert.Equal(300m, (decimal)s.Llamar("ObtenerComprobanteProveedorPorPK", new { schema = s.Esquema, idComprobante = id })["VL_SALDO"]);
            var det = s.Llamar("ObtenerDetallesComprobantesProveedor", new { schema = s.Esquema, idProveedor = 1 }).Single(d => (int)d["ID_CBTE"] == id);
            Assert.Equal(300m, (decimal)det["VL_SALDO"]);
            Assert.Equal(1, (int)det["tipoPago"]);
        }

        [Fact]
        public void PagarComprobanteSaldaUnaVezYRechazaPagoMenorYRepetido()
        {
            var id = Comprobante(250m);
            var dets = new JArray(s.Llamar("ObtenerDetallesComprobantesProveedor", new { schema = s.Esquema, idProveedor = 1 }).Where(d => (int)d["ID_CBTE"] == id));
            var cbtes = new[] { new { Id = id, Linea = 0, Saldo = 250m } };
            Assert.True((bool)s.Llamar("PuedePagarse", new { schema = s.Esquema, cbtes }));

            object Pago(decimal valores) => new { schema = s.Esquema, dets, totalValores = valores, chbACuenta = false, idCaja = 1, idUsuario = 1, _totalAPagar = 250m, idProveedor = 1, idOrden = -1,
                lineasPago = new[] { new { CodigoValor = "EF", MontoValor = valores, VencimientoValor = DateTime.Today } } };

            // Values below the total to pay are refused before anything is written
            Assert.Equal(-2, (int)s.Llamar("PagarComprobante", Pago(200m))["Item1"]);
            Assert.Equal(250m, (decimal)s.Llamar("ObtenerDetalleComprobanteProveedorPorPK", new { schema = s.Esquema, idComprobante = id, linea = 0 })["VL_SALDO"]);

            var pago = s.Llamar("PagarComprobante", Pago(250m));
            Assert.True((int)pago["Item1"] > 0 && (int)pago["Item2"] > 0);
            Assert.Equal(0m, (decimal)s.Llamar("ObtenerDetalleComprobanteProveedorPorPK", new { schema = s.Esquema, idComprobante = id, linea = 0 })["VL_SALDO"]);
            Assert.Equal(-250m, (decimal)s.Llamar("SaldoValor", new { schema = s.Esquema, valor = "EF", fecha = DateTime.Today, idCaja = 1 }));
            Assert.Equal(250m, (decimal)s.Llamar("DetallesPagoProveedor", new { schema = s.Esquema, idMovimiento = (int)pago["Item1"] }).Sum(d => (decimal)d["Pago"]));

            // Paying the same balance again: the check says no and the payment is refused, leaving the box as it was
            Assert.False((bool)s.Llamar("PuedePagarse", new { schema = s.Esquema, cbtes }));
            Assert.Equal(-1, (int)s.Llamar("PagarComprobante", Pago(250m))["Item1"]);
            Assert.Equal(-250m, (decimal)s.Llamar("SaldoValor", new { schema = s.Esquema, valor = "EF", fecha = DateTime.Today, idCaja = 1 }));
        }
    }
}
