/*
 * Loads a consortium's expenses for one period and its settlement summary over a one-period range.
 * The data is accounts, rubros and movements inserted directly on top of the shared DatosT2
 * consortium. Expenses come back as category 1 lines and category 2 account totals. The last step
 * checks that loading still works once no group is principal.
 */
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class ReporteResumenConsorcioTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public ReporteResumenConsorcioTests(Servicio s) { this.s = s; DatosT2.Consorcio(s); }

        [Fact]
        public void GastosDelPeriodoConTotalPorCuenta()
        {
            // Account 7 belongs to consortium 1, is totalled and has rubro 4 in section 2. Account
            // 8 is stored under consortium -1 with no rubro. Movements 1 and 2 go to account 7 and
            // movement 3 to account 8. Movement 4, of tipo 0, is the only one left out of the
            // expenses.
            s.Sql(@"INSERT INTO liquida_rubros (""CD_LIQUIDA_RUBRO"", ""CD_LIQUIDA_SECCION"", ""DS_LIQUIDA_RUBRO"") VALUES (4, 2, 'Mantenimiento');
                    INSERT INTO cuentas (""CD_LIQUIDA_SUBRUBRO"", ""idConsorcio"", ""DS_LIQUIDA_SUBRUBRO"", ""LG_LIQ_TOTAL_SUBRUBRO"", ""CD_LIQUIDA_RUBRO"") VALUES (7, 1, 'Limpieza', true, 4), (8, -1, 'Luz', false, NULL);
                    INSERT INTO movimientos (id, tipo, total, descripcion) VALUES (1, 1, 100, 'Pago'), (2, 1, 250, 'Pago'), (3, 1, 80, 'Pago'), (4, 0, 500, 'Cobranza');
                    INSERT INTO movimientos_detalle (""idMovimiento"", ""nroLinea"", importe, ""idSubrubro"", ""idConsorcio"", ""idPeriodo"")
                    VALUES (1, 0, 100, 7, 1, '2024-05'), (2, 0, 250, 7, 1, '2024-05'), (3, 0, 80, 8, 1, '2024-05'), (4, 0, 500, -1, 1, '2024-05')");

            var gastos = s.Llamar("CargarGastosConsorcio", new { schema = s.Esquema, idConsorcio = 1, idPeriodo = "2024-05" });
            // The lines of the account totalled are only in its total
            Assert.Equal(new[] { 80m }, gastos.Where(g => (int)g["Categoria"] == 1).Select(g => (decimal)g["Importe"]));
            var total = gastos.Single(g => (int)g["Categoria"] == 2);
            // 100 + 250 from movements 1 and 2 make up the Limpieza total.
            Assert.Equal(350m, (decimal)total["Importe"]);
            Assert.Equal("Limpieza", (string)total["Descripcion"]);
            // Each line and the total carry the account's rubro and its section
            Assert.Equal(new[] { " 0 " }, gastos.Where(g => (int)g["Categoria"] == 1).Select(g => g["Rubro"] + " " + g["IdRubro"] + " " + g["Seccion"]));
            Assert.Equal("Mantenimiento 4 2", total["Rubro"] + " " + total["IdRubro"] + " " + total["Seccion"]);

            var resumen = s.Llamar("CargarResumenLiquidaciones", new { schema = s.Esquema, idConsorcio = 1, idPeriodoDesde = "2024-05", idPeriodoHasta = "2024-05" });
            Assert.Equal(new[] { "Limpieza Mantenimiento", "Luz " }, resumen["Egresos"].Select(e => e["Cuenta"] + " " + e["Rubro"]));

            // Without a principal group the expenses still load
            s.Sql("UPDATE liquida_grupos SET principal = false");
            // The update above clears the principal flag on every group, and the Limpieza total is
            // still 350.
            Assert.Equal(350m, (decimal)s.Llamar("CargarGastosConsorcio", new { schema = s.Esquema, idConsorcio = 1, idPeriodo = "2024-05" }).Single(g => (int)g["Categoria"] == 2)["Importe"]);
        }
    }
}
