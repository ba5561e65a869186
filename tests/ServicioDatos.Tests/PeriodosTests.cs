/*
 * Exercises a consortium's period cycle: closing the period in course, which opens the next month
 * and stores each group's balances, and reverting that close. Periods are inserted through a
 * helper that marks each one either in course or closed. Cerrar wraps the close call with a fixed
 * next cut date and user. The second test compares the stored balances with the financial
 * settlement loaded just before closing, so that load must come before the close.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class PeriodosTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public PeriodosTests(Servicio s) { this.s = s; }

        /// <summary>
        /// cerrado is written as NOT enCurso, so every inserted period is exactly one of the two.
        /// </summary>
        void Periodo(int consorcio, string periodo, bool enCurso) =>
            s.Sql("INSERT INTO periodos (\"idConsorcio\", periodo, \"enCurso\", cerrado) VALUES (@p1, @p2, @p3, NOT @p3)", consorcio, periodo, enCurso);

        JToken Cerrar(int consorcio, string periodo) =>
            s.Llamar("CerrarPeriodoConsorcio", new { schema = s.Esquema, idConsorcio = consorcio, idPeriodo = periodo, proximoCorte = new DateTime(2024, 4, 30), idUsuario = 9 });

        [Fact]
        public void CerrarPeriodoCierraSoloElEnCursoYAbreElSiguiente()
        {
            // The PC_INTERES of consortium 1 is the 2.5 that the new period is expected to carry.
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
            // Consortium 2 also had 2024-03 in course, and closing consortium 1 leaves it
            // untouched.
            Assert.Equal("2024-03", (string)s.Llamar("ObtenerPeriodoActualConsorcio", new { schema = s.Esquema, idConsorcio = 2 })["periodo"]);

            // 2024-02 is already closed, so closing it again throws.
            Assert.Throws<ErrorDelServicio>(() => Cerrar(1, "2024-02"));
            // The combo lists the periods newest first.
            Assert.Equal(new[] { "2024-04", "2024-03", "2024-02" }, s.Llamar("PeriodosCombos", new { schema = s.Esquema, consorcio = 1 }).Select(p => (string)p["ID"]));
        }

        [Fact]
        public void CerrarPeriodoArrastraSaldosDeGruposYRevertirLoDeshaceSalvoConExpensasGeneradas()
        {
            // Una cobranza por concepto (grupo 33) y otra sin concepto que se reparte 100/300, un gasto sin reparto, un pago de
            // un comprobante repartido 1:2 y un contramovimiento; el cierre guarda lo que muestra la liquidación financiera.
            s.Sql("INSERT INTO consorcios (\"CD_CONSORCIO\", activo) VALUES (3, true);" +
                  "INSERT INTO liquida_grupos (id, \"CD_CONSORCIO\", \"LG_ANULADO\", principal, \"NO_ORDEN\") VALUES (31, 3, false, true, 0), (32, 3, true, false, 1), (33, 3, false, false, 2);" +
                  "INSERT INTO conceptosfacturacion (id, idconsorcio, idgrupo) VALUES (301, 3, 33);" +
                  "INSERT INTO saldos_grupos (\"idConsorcio\", \"idGrupo\", \"idPeriodo\", \"saldoInicio\", entradas, salidas) VALUES (3, 31, '2024-02', 100, 50, 30);" +
                  "INSERT INTO movimientos (id, tipo, \"tipoDoc\") VALUES (301, 0, 0), (302, 1, 0), (303, 1, 0), (304, 1, -100);" +
                  "INSERT INTO movimientos_detalle (\"idMovimiento\", \"nroLinea\", importe, \"idConsorcio\", \"idPeriodo\", \"idConcepto\", \"idRecibo\", \"idCbteDetalle\", \"noLineaDetalle\") " +
                  "VALUES (301, 1, 200, 3, '2024-03', 301, 1, 0, 0), (301, 2, 400, 3, '2024-03', NULL, 1, 0, 0), (302, 1, 80, 3, '2024-03', NULL, 0, 0, 0), " +
                  "(303, 1, 90, 3, '2024-03', NULL, 0, 77, 1), (304, 1, 500, 3, '2024-03', NULL, 0, 0, 0);" +
                  "INSERT INTO movimientos_por_grupo (\"idConsorcio\", \"idPeriodo\", \"idMovimiento\", \"nroLinea\", \"idGrupo\", tipo, importe) " +
                  "VALUES (3, '2024-02', 77, 1, 31, 3, 1), (3, '2024-02', 77, 1, 33, 3, 2)");
            Periodo(3, "2024-02", false);
            Periodo(3, "2024-03", true);
            var ingresos = new[] { new Dictionary<string, object> { { "idMovimiento", 301 }, { "nroLinea", 2 }, { "grupo_31", 100m }, { "grupo_33", 300m } } };
            Assert.True((bool)s.Llamar("GuardarLiquidacionExpensas", new { schema = s.Esquema, idConsorcio = 3, idPeriodo = "2024-03", egresos = new object[0], ingresos, config = (object)null }));
            var liquidacion = s.Llamar("CargarLiquidacionFinanciera", new { schema = s.Esquema, idConsorcio = 3, idPeriodo = "2024-03", impresion = false });
            Cerrar(3, "2024-03");

            Func<JToken, decimal[]> valores = g => new[] { (decimal)g["idGrupo"], (decimal)g["saldoInicio"], (decimal)g["entradas"], (decimal)g["salidas"] };
            var saldos = s.Llamar("CargarSaldosGrupos", new { schema = s.Esquema, idConsorcio = 3, idPeriodo = "2024-03" }).OrderBy(g => (int)g["idGrupo"]).Select(valores).ToList();
            // Group 31 opens at 100 + 50 - 30 = 120 from February's row. It takes in 100 and pays
            // the 80 expense plus a third of the 90 payment (30), 110 in all. Group 33 takes in
            // 200 + 300 = 500 and pays two thirds of 90 (60). Group 32 is cancelled and has no
            // row.
            Assert.Equal(new[] { new[] { 31m, 120m, 100m, 110m }, new[] { 33m, 0m, 500m, 60m } }, saldos);
            Assert.Equal(liquidacion["Saldos"].Select(valores), saldos);

            // With no period given, the revert acts on the last close: 2024-03 is in course again,
            // its stored balances are gone and 2024-04 leaves the combo.
            var revertido = s.Llamar("RevertirCierrePeriodo", new { schema = s.Esquema, idConsorcio = 3 });
            Assert.Equal("2024-03", (string)revertido["periodo"]);
            Assert.True((bool)revertido["enCurso"]);
            Assert.Empty(s.Llamar("CargarSaldosGrupos", new { schema = s.Esquema, idConsorcio = 3, idPeriodo = "2024-03" }));
            Assert.Equal(new[] { "2024-03", "2024-02" }, s.Llamar("PeriodosCombos", new { schema = s.Esquema, consorcio = 3 }).Select(p => (string)p["ID"]));

            Cerrar(3, "2024-03");
            s.Sql("UPDATE periodos SET \"expensaGenerada\" = true WHERE \"idConsorcio\" = 3 AND periodo = '2024-04'");
            // Once 2024-04 has its expensas generated, the revert leaves it as the current period
            // and keeps both 2024-03 balance rows.
            Assert.Equal("2024-04", (string)s.Llamar("RevertirCierrePeriodo", new { schema = s.Esquema, idConsorcio = 3 })["periodo"]);
            Assert.Equal("2024-04", (string)s.Llamar("ObtenerPeriodoActualConsorcio", new { schema = s.Esquema, idConsorcio = 3 })["periodo"]);
            Assert.Equal(2, s.Llamar("CargarSaldosGrupos", new { schema = s.Esquema, idConsorcio = 3, idPeriodo = "2024-03" }).Count());
        }
    }
}
