using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class CobranzasTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public CobranzasTests(Servicio s) { this.s = s; DatosT2.Consorcio(s); }

        JArray Pendientes(string unidad) => DatosT2.Pendientes(s, unidad);
        string Cobrar(JArray cbtes, decimal aPagar, decimal efectivo, string unidad) => DatosT2.Cobrar(s, cbtes, aPagar, efectivo, unidad);

        [Fact]
        public void CobrarParteDeLaExpensaDejaElResto()
        {
            var unidad = DatosT2.Unidad(s, 1, 1000m);
            var recibo = int.Parse(Cobrar(Pendientes(unidad), 400m, 400m, unidad));

            Assert.Equal(600m, (decimal)Pendientes(unidad).Single()["VL_SALDO"]);
            var cobranza = s.Llamar("ReporteCobranza", new { schema = s.Esquema, consorcio = 1, periodo = "2024-05", usuario = 0, mostrar_anulados = false }).Single(c => (int)c["IdRecibo"] == recibo);
            Assert.Equal(400m, (decimal)cobranza["Importe"]);
            Assert.Equal(new[] { recibo }, s.Llamar("ObtenerRecibosMovimiento", new { schema = s.Esquema, idMovimiento = (int)cobranza["IdMovimiento"] }).Select(r => (int)r));
        }

        [Fact]
        public void PagoMayorQueLaExpensaQuedaACuenta()
        {
            var unidad = DatosT2.Unidad(s, 2, 1000m);
            Cobrar(Pendientes(unidad), 1000m, 1200m, unidad);

            var credito = Pendientes(unidad).Single();
            Assert.Equal(-3, (int)credito["idConcepto"]);
            Assert.Equal(-200m, (decimal)credito["saldoSumado"]);
            Assert.Equal(-200m, (decimal)s.Llamar("SaldoAnteriorUnidad", new { schema = s.Esquema, idUnidad = unidad, fechaDesde = DateTime.Now.AddDays(1) }));
        }

        [Fact]
        public void PagoParcialSeRepartePorPartesEntreExpensaEIntereses()
        {
            var unidad = DatosT2.Unidad(s, 4, 1000m);
            s.Sql("UPDATE periodos SET interes = 10");
            var cbtes = (JArray)s.Llamar("ComprobantesParaCobranzas", new { schema = s.Esquema, idConsorcio = 1, idUnidad = unidad, fecha = DateTime.Today, calcularIntereses = true });
            Assert.Equal(1100m, (decimal)cbtes[0]["saldoSumado"]);
            Cobrar(cbtes, 550m, 550m, unidad);

            var pendiente = Pendientes(unidad).Single();
            Assert.Equal(500m, (decimal)pendiente["VL_SALDO"]);
            Assert.Equal(50m, (decimal)pendiente["intereses"]);
            Assert.Equal(550m, (decimal)s.Llamar("SaldoAnteriorUnidad", new { schema = s.Esquema, idUnidad = unidad, fechaDesde = DateTime.Now.AddDays(1) }));
        }

        [Fact]
        public void CobranzaConSaldoDesactualizadoNoSeGuarda()
        {
            var unidad = DatosT2.Unidad(s, 3, 1000m);
            var cbtes = Pendientes(unidad);
            var id = (int)cbtes[0]["ID_CBTE"];
            var saldos = new[] { new { Key = id, Value = 1000m } };
            Assert.True((bool)s.Llamar("PuedeCobrarse", new { schema = s.Esquema, cbtes = saldos, recibos = (object)null }));

            s.Sql(@"UPDATE unidades_cbtes SET ""VL_SALDO"" = 700 WHERE ""ID_CBTE"" = @p1", id);
            Assert.False((bool)s.Llamar("PuedeCobrarse", new { schema = s.Esquema, cbtes = saldos, recibos = (object)null }));
            Assert.Null(Cobrar(cbtes, 1000m, 1000m, unidad));
            Assert.Equal(700m, (decimal)Pendientes(unidad).Single()["VL_SALDO"]);
        }
    }
}
