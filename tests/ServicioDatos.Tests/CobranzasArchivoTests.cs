using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class CobranzasArchivoTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public CobranzasArchivoTests(Servicio s) { this.s = s; DatosT2.Consorcio(s); }

        [Fact]
        public void AnularCobranzaDevuelveLaDeuda()
        {
            var unidad = DatosT2.Unidad(s, 1, 1000m);
            var recibo = int.Parse(DatosT2.Cobrar(s, DatosT2.Pendientes(s, unidad), 400m, 400m, unidad));
            Func<JToken> cobranza = () => s.Llamar("ReporteCobranza", new { schema = s.Esquema, consorcio = 1, periodo = "2024-05", usuario = 0, mostrar_anulados = true })
                .Single(c => (int)c["IdRecibo"] == recibo);
            var movimiento = (int)cobranza()["IdMovimiento"];

            Assert.Equal(0, (int)s.Llamar("AnularCobranza", new { schema = s.Esquema, idMovimiento = movimiento, idUsuario = 1, idCaja = 1 }));
            Assert.Equal(1000m, (decimal)DatosT2.Pendientes(s, unidad).Single()["VL_SALDO"]);
            Assert.True((bool)cobranza()["Anulado"]);
            Assert.Equal(1, (int)s.Llamar("AnularCobranza", new { schema = s.Esquema, idMovimiento = movimiento, idUsuario = 1, idCaja = 1 }));
        }

        [Fact]
        public void SaldoACuentaSeAplicaALaDeuda()
        {
            var unidad = DatosT2.Unidad(s, 2, 1000m);
            DatosT2.Cobrar(s, DatosT2.Pendientes(s, unidad), 1000m, 1200m, unidad);
            s.Sql(@"INSERT INTO unidades_cbtes (""CD_CBTE"", ""CD_CBTE_CONCEPTO"", ""CD_CONSORCIO"", ""ID_UNIDAD"", ""ID_PERIODO"", ""DT_EMISION"", ""TP_INGRESO"", ""VL_TOTAL"", ""VL_SALDO"")
                    VALUES ('FC', 'EX', 1, @p1, '2024-05', '2024-05-20', 'A', 500, 500)", unidad);

            Assert.True((bool)s.Llamar("AplicarSaldoNegativoUnidades", new { schema = s.Esquema, idConsorcio = 1, idUsuario = 1, idCaja = 1 }));
            var pendiente = DatosT2.Pendientes(s, unidad).Single();
            Assert.Equal(300m, (decimal)pendiente["VL_SALDO"]);
            Assert.Equal(500m, (decimal)pendiente["VL_TOTAL"]);
            Assert.Equal(300m, (decimal)s.Llamar("SaldoAnteriorUnidad", new { schema = s.Esquema, idUnidad = unidad, fechaDesde = DateTime.Now.AddDays(1) }));
        }
    }
}
