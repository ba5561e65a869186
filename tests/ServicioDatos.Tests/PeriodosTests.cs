using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class PeriodosTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public PeriodosTests(Servicio s) { this.s = s; }

        void Periodo(int consorcio, string periodo, bool enCurso) =>
            s.Sql("INSERT INTO periodos (\"idConsorcio\", periodo, \"enCurso\", cerrado) VALUES (@p1, @p2, @p3, NOT @p3)", consorcio, periodo, enCurso);

        JToken Cerrar(int consorcio, string periodo) =>
            s.Llamar("CerrarPeriodoConsorcio", new { schema = s.Esquema, idConsorcio = consorcio, idPeriodo = periodo, proximoCorte = new DateTime(2024, 4, 30), idUsuario = 9 });

        [Fact]
        public void CerrarPeriodoCierraSoloElEnCursoYAbreElSiguiente()
        {
            s.Sql("INSERT INTO consorcios (\"CD_CONSORCIO\", \"PC_INTERES\", activo) VALUES (1, 2.5, true), (2, 3, true)");
            Periodo(1, "2024-02", false);
            Periodo(1, "2024-03", true);
            Periodo(2, "2024-03", true);

            var nuevo = Cerrar(1, "2024-03");
            Assert.Equal("2024-04", (string)nuevo["periodo"]);
            Assert.Equal(2.5m, (decimal)nuevo["interes"]);
            Assert.Equal(new DateTime(2024, 4, 30), (DateTime)nuevo["proximoCorte"]);
            Assert.Equal("2024-04", (string)s.Llamar("ObtenerPeriodoActualConsorcio", new { schema = s.Esquema, idConsorcio = 1 })["periodo"]);
            Assert.Equal("2024-03", (string)s.Llamar("ObtenerUltimoPeriodoCerradoConsorcio", new { schema = s.Esquema, idConsorcio = 1 }));
            Assert.Equal("2024-03", (string)s.Llamar("ObtenerPeriodoActualConsorcio", new { schema = s.Esquema, idConsorcio = 2 })["periodo"]);

            Assert.Throws<ErrorDelServicio>(() => Cerrar(1, "2024-02"));
            Assert.Equal(new[] { "2024-04", "2024-03", "2024-02" }, s.Llamar("PeriodosCombos", new { schema = s.Esquema, consorcio = 1 }).Select(p => (string)p["ID"]));
        }

        [Fact]
        public void CerrarPeriodoArrastraSaldosDeGruposYRevertirLoDeshaceSalvoConExpensasGeneradas()
        {
            s.Sql("INSERT INTO consorcios (\"CD_CONSORCIO\", activo) VALUES (3, true);" +
                  "INSERT INTO liquida_grupos (id, \"CD_CONSORCIO\", \"LG_ANULADO\") VALUES (31, 3, false), (32, 3, true);" +
                  "INSERT INTO saldos_grupos (\"idConsorcio\", \"idGrupo\", \"idPeriodo\", \"saldoInicio\", entradas, salidas) VALUES (3, 31, '2024-02', 100, 50, 30);" +
                  "INSERT INTO movimientos_por_grupo (\"idConsorcio\", \"idPeriodo\", \"idMovimiento\", \"nroLinea\", \"idGrupo\", tipo, importe) " +
                  "VALUES (3, '2024-03', 1, 1, 31, 0, 200), (3, '2024-03', 2, 1, 31, 1, 80), (3, '2024-03', 3, 1, 31, 3, 999), (3, '2024-02', 4, 1, 31, 0, 7)");
            Periodo(3, "2024-02", false);
            Periodo(3, "2024-03", true);
            Cerrar(3, "2024-03");

            var saldo = s.Llamar("CargarSaldosGrupos", new { schema = s.Esquema, idConsorcio = 3, idPeriodo = "2024-03" }).Single();
            Assert.Equal(31, (int)saldo["idGrupo"]);
            Assert.Equal(new[] { 120m, 200m, 80m }, new[] { (decimal)saldo["saldoInicio"], (decimal)saldo["entradas"], (decimal)saldo["salidas"] });

            var revertido = s.Llamar("RevertirCierrePeriodo", new { schema = s.Esquema, idConsorcio = 3 });
            Assert.Equal("2024-03", (string)revertido["periodo"]);
            Assert.True((bool)revertido["enCurso"]);
            Assert.Empty(s.Llamar("CargarSaldosGrupos", new { schema = s.Esquema, idConsorcio = 3, idPeriodo = "2024-03" }));
            Assert.Equal(new[] { "2024-03", "2024-02" }, s.Llamar("PeriodosCombos", new { schema = s.Esquema, consorcio = 3 }).Select(p => (string)p["ID"]));

            Cerrar(3, "2024-03");
            s.Sql("UPDATE periodos SET \"expensaGenerada\" = true WHERE \"idConsorcio\" = 3 AND periodo = '2024-04'");
            Assert.Equal("2024-04", (string)s.Llamar("RevertirCierrePeriodo", new { schema = s.Esquema, idConsorcio = 3 })["periodo"]);
            Assert.Equal("2024-04", (string)s.Llamar("ObtenerPeriodoActualConsorcio", new { schema = s.Esquema, idConsorcio = 3 })["periodo"]);
            Assert.Single(s.Llamar("CargarSaldosGrupos", new { schema = s.Esquema, idConsorcio = 3, idPeriodo = "2024-03" }));
        }
    }
}
