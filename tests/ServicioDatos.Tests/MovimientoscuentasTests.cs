using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class MovimientoscuentasTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public MovimientoscuentasTests(Servicio s)
        {
            this.s = s;
            DatosT4.CajaConsorcioYProveedor(s);
            s.Sql(@"INSERT INTO bancos_cuentas (""CD_BANCO_CUENTA"", ""DS_BANCO_CUENTA_NOMBRE"", ""CD_CONSORCIO_ASOCIADO"") VALUES (5, 'Galicia CC', -1), (6, 'Nación Rivadavia', 2)
                    ON CONFLICT DO NOTHING");
        }

        decimal Efectivo() => (decimal)s.Llamar("SaldoValor", new { schema = s.Esquema, valor = "EF", fecha = DateTime.Today, idCaja = 1 });
        decimal Banco(int cuenta) => (decimal)s.Llamar("SaldoAnteriorCuenta", new { schema = s.Esquema, idCuenta = cuenta, fecha = DateTime.Today.AddDays(1) });

        [Fact]
        public void MovimientoEntreCuentasPasaEfectivoAlBancoYAnularloLoDevuelve()
        {
            var antes = Efectivo();
            Assert.True((int)s.Llamar("GuardarMovimientoEntreCuentas", new { schema = s.Esquema, idUsuario = 1,
                salidas = new[] { new { Tipo = "EF", Caja = 1, Monto = 500m } },
                entradas = new[] { new { Tipo = "BD", Caja = 5, Banco = "007", Titular = "Consorcio", Monto = 500m } } }) > 0);
            Assert.Equal(antes - 500m, Efectivo());
            Assert.Equal(500m, Banco(5));

            var mov = s.Llamar("ObtenerMovimientosEntreCuentas", new { schema = s.Esquema, desde = DateTime.Today, hasta = DateTime.Today, anulados = false, codigo = "", idCuenta = 5 }).Single();
            Assert.Equal("Caja central", (string)mov["CuentaOrigen"]);
            Assert.Equal("Galicia CC", (string)mov["CuentaDestino"]);

            // The entry is saved right after the exit; both are voided together
            Assert.Equal("", (string)s.Llamar("AnularMovimiento", new { schema = s.Esquema, idMov1 = (int)mov["Id"], idMov2 = (int)mov["Id"] + 1, idUsuario = 1 }));
            Assert.Equal(antes, Efectivo());
            Assert.Equal(0m, Banco(5));
        }

        [Fact]
        public void MovimientosVariosMuevenLaCajaYSeAnulanUnaSolaVez()
        {
            var antes = Efectivo();
            var id = DatosT4.MovimientoVario(s, 0, "Alquiler cochera", 12, 1000m);
            Assert.Equal(antes + 1000m, Efectivo());
            Assert.Equal("", (string)s.Llamar("AnularMovimiento", new { schema = s.Esquema, idMov1 = id, idMov2 = -1, idUsuario = 1 }));
            Assert.Equal(antes, Efectivo());
            Assert.Equal("El movimiento ya se encuentra anulado.", (string)s.Llamar("AnularMovimiento", new { schema = s.Esquema, idMov1 = id, idMov2 = -1, idUsuario = 1 }));

            // A bank account tied to another building cannot pay this building's expenses: nothing is written
            Assert.Equal(-2, (int)s.Llamar("GuardarMovimientosVarios", new { schema = s.Esquema, tipo = 1, idUsuario = 1, idCaja = 1,
                detalles = new[] { new { Linea = 0, Descripcion = "Pintura", Importe = 1000m, IdConsorcio = 1, IdSubrubro = 14, IdUnidad = "" } },
                lineasPago = new[] { new { CodigoValor = "BD", MontoValor = 1000m, NumeroValor = "77", DatosValor = new { CodigoBanco = "011", CodigoBancoCuenta = 6m } } } }));
            Assert.Empty(s.Llamar("ObtenerMovimientosVarios", new { schema = s.Esquema, tipo = -1, consorcio = 1, unidad = "", subrubro = 14, desde = DateTime.Today, hasta = DateTime.Today.AddDays(1) }));
        }
    }
}
