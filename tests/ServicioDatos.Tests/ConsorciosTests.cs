using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class ConsorciosTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public ConsorciosTests(Servicio s) { this.s = s; }

        void Guardar(bool esNuevo, string nombre, decimal interes) =>
            s.Llamar("GuardarConsorcio", new { schema = s.Esquema, idUsuario = 1, periodoInicial = "2024-05", esNuevo, cdConsorcio = 7, dsConsorcioNombre = nombre, pcInteres = interes, activo = true });

        [Fact]
        public void GuardarConsorcioYCargarlo()
        {
            Guardar(true, "Torre Norte", 3m);
            Guardar(false, "Torre Sur", 4m);

            var consorcio = s.Llamar("CargarConsorcio", new { schema = s.Esquema, cdConsorcio = 7 });
            Assert.Equal("Torre Sur", (string)consorcio["DS_CONSORCIO_NOMBRE"]);
            Assert.Equal(4m, (decimal)consorcio["PC_INTERES"]);
            Assert.Equal(0m, (decimal)s.Llamar("SaldoYGastosConsorcio", new { schema = s.Esquema, idConsorcio = 7, idPeriodo = "" })["saldo"]);

            var error = Assert.Throws<ErrorDelServicio>(() => Guardar(true, "Otra", 1m));
            Assert.Equal(500, error.Estado);
            Assert.Equal("Torre Sur", (string)s.Llamar("CargarConsorcio", new { schema = s.Esquema, cdConsorcio = 7 })["DS_CONSORCIO_NOMBRE"]);

            var unidad = new { ID_UNIDAD = "0007-0002", CD_CONSORCIO = 7, NO_UNIDAD = "0002", DS_PISO = "1", DS_LETRA = "A", DS_LIQUIDACION_NOMBRE = "Gómez", CD_UNIDAD_ESTADO = "A" };
            Assert.True((bool)s.Llamar("GuardarUnidad", new { schema = s.Esquema, unidad }));
            var estado = s.Llamar("EstadoConsorcio", new { schema = s.Esquema, idConsorcio = 7 }).Single();
            Assert.Equal("0007-0002", (string)estado["idUnidad"]);
            Assert.Equal("0002-1A, Gómez", (string)estado["Nombre"]);
            Assert.Equal("Gómez", (string)estado["DS_UNIDAD_NOMBRE"]);
        }

        [Fact]
        public void SaldoYGastosDejanFueraUnMovimientoAnuladoYSuContramovimiento()
        {
            DatosT4.CajaConsorcioYProveedor(s);
            DatosT4.MovimientoVario(s, 0, "Alquiler cochera", 12, 1000m);
            var gasto = DatosT4.MovimientoVario(s, 1, "Pintura", 12, 300m);
            Assert.Equal(700m, (decimal)s.Llamar("SaldoYGastosConsorcio", new { schema = s.Esquema, idConsorcio = 1, idPeriodo = "2024-05" })["saldo"]);

            Assert.Equal("", (string)s.Llamar("AnularMovimiento", new { schema = s.Esquema, idMov1 = gasto, idMov2 = -1, idUsuario = 1 }));
            var saldo = s.Llamar("SaldoYGastosConsorcio", new { schema = s.Esquema, idConsorcio = 1, idPeriodo = "2024-05" });
            Assert.Equal(1000m, (decimal)saldo["saldo"]);
            Assert.Equal(0m, (decimal)saldo["gastos_pagados"]);
        }
    }
}
