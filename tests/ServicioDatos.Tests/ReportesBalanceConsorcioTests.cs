/*
 * Checks that the consorcio balance for one period groups detail lines by account and drops voided
 * movements and other periods. A detail line with no account shows under its movement's
 * description.
 */
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class ReportesBalanceConsorcioTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public ReportesBalanceConsorcioTests(Servicio s) { this.s = s; }

        [Fact]
        public void BalancePorCuentaSinLoAnulado()
        {
            // Account 7 carries 500 in expenses, but movement 3 is voided and movement 4's detail
            // is in 2024-04, so only 350 should count for 2024-05.
            s.Sql(@"INSERT INTO cuentas (""CD_LIQUIDA_SUBRUBRO"", ""idConsorcio"", ""DS_LIQUIDA_SUBRUBRO"") VALUES (7, -1, 'Limpieza');
                    INSERT INTO movimientos (id, tipo, total, descripcion, anulado) VALUES (1, 0, 500, 'Cobranza', false), (2, 1, 350, 'Pago', false), (3, 1, 90, 'Pago', true), (4, 1, 60, 'Pago', false);
                    INSERT INTO movimientos_detalle (""idMovimiento"", ""nroLinea"", importe, ""idSubrubro"", ""idConsorcio"", ""idPeriodo"")
                    VALUES (1, 0, 500, -1, 1, '2024-05'), (2, 0, 350, 7, 1, '2024-05'), (3, 0, 90, 7, 1, '2024-05'), (4, 0, 60, 7, 1, '2024-04')");

            var balance = s.Llamar("CargarBalanceConsorcio", new { schema = s.Esquema, idConsorcio = 1, idPeriodo = "2024-05" });
            Assert.Equal(new[] { "Cobranza", "Limpieza" }, balance.Select(b => (string)b["Cuenta"]));
            Assert.Equal(new[] { 500m, 0m }, balance.Select(b => (decimal)b["Ingresos"]));
            Assert.Equal(new[] { 0m, 350m }, balance.Select(b => (decimal)b["Egresos"]));
            // Saldo is Ingresos minus Egresos on each row: 500 - 0 and 0 - 350.
            Assert.Equal(new[] { 500m, -350m }, balance.Select(b => (decimal)b["Saldo"]));
        }
    }
}
