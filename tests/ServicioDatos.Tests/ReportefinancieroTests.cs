/*
 * Checks that the financial report, the per-account report and the prior balance of an account all
 * leave out a voided movement. The data is seeded by DatosT4 in the fixture's schema.
 */
using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class ReportefinancieroTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        /// <summary>
        /// xUnit builds the test class once per fact, so DatosT4.CajaConsorcioYProveedor seeds the
        /// shared schema before each fact.
        /// </summary>
        public ReportefinancieroTests(Servicio s) { this.s = s; DatosT4.CajaConsorcioYProveedor(s); }

        [Fact]
        public void ReportesSumanIngresosYEgresosPorCuentaSinLosAnulados()
        {
            // Account 20 exists both as a general account (consorcio -1) and as one for consorcio
            // 1, and the report below shows consorcio 1's own name for it.
            s.Sql(@"INSERT INTO cuentas (""CD_LIQUIDA_SUBRUBRO"", ""idConsorcio"", ""DS_LIQUIDA_SUBRUBRO"") VALUES (12, -1, 'Alquileres'), (20, -1, 'Mantenimiento'), (20, 1, 'Mantenimiento Rivadavia')");
            DatosT4.MovimientoVario(s, 0, "Alquiler cochera", 12, 1000m);
            DatosT4.MovimientoVario(s, 1, "Arreglo portón", 20, 300m);
            var anulado = DatosT4.MovimientoVario(s, 1, "Cargado dos veces", 20, 300m);
            // The test expects an empty string back from a successful void of the duplicate 300
            // movement.
            Assert.Equal("", (string)s.Llamar("AnularMovimiento", new { schema = s.Esquema, idMov1 = anulado, idMov2 = -1, idUsuario = 1 }));

            // Saldo 700 is the 1000 income minus the one 300 expense that stays. The second 300 is
            // the voided one.
            Assert.Equal(700m, (decimal)s.Llamar("ReporteFinanciero", new { schema = s.Esquema, idAdministracion = 1 }).Single(r => (int)r["IdConsorcio"] == 1)["Saldo"]);

            var lineas = s.Llamar("ReporteCuentasContables", new { schema = s.Esquema, periodo = "2024-05", cdValor = "", tipoMov = -1, paramSort = "cuenta", origenMov = "",
                usuario = -1, consorcio = 1, cuenta = -1, categoria = -1 });
            Assert.Equal(new[] { "Alquileres|1000|0", "Mantenimiento Rivadavia|0|300" }, lineas.Select(l => $"{l["Cuenta"]}|{(decimal)l["Ingreso"]:0}|{(decimal)l["Egreso"]:0}"));
            // With desde set to tomorrow, every movement counts as earlier, so the prior balance
            // of account 20 is the single unvoided 300 expense, signed negative.
            Assert.Equal(-300m, (decimal)s.Llamar("SaldoAnteriorCuentaContable", new { schema = s.Esquema, periodo = "", desde = DateTime.Today.AddDays(1), consorcio = 1, cuenta = 20, categoria = -1 }));
        }
    }
}
