/*
 * Checks the filters of the cheque listing: portfolio state, holder, minimum amount and emission
 * date range.
 */
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class ValoresChequesTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public ValoresChequesTests(Servicio s) { this.s = s; }

        [Fact]
        public void ListadoValoresFiltraCarteraTitularEImporte()
        {
            s.Sql("INSERT INTO bancos (\"CD_BANCO\", \"DS_BANCO_NOMBRE\") VALUES ('007', 'Galicia')");
            // In the first listing, states P and R count as in portfolio and state E does not.
            s.Sql(@"INSERT INTO caja_valores (""ID_VALOR"", ""CD_VALOR"", ""CD_VALOR_ESTADO"", ""CD_BANCO"", ""NO_VALOR"", ""DS_TITULAR"", ""VL_IMPORTE"") VALUES
                    ('CH-007-1', 'CH', 'P', '007', 1, 'Juan Pérez', 100), ('CH-007-2', 'CH', 'R', '007', 2, 'Ana Gómez', 300),
                    ('CH-007-3', 'CH', 'E', '007', 3, 'Juan Pérez', 200)");

            var cartera = s.Llamar("ListadoValores", new { schema = s.Esquema, soloEnCartera = true });
            Assert.Equal(new[] { "CH-007-1", "CH-007-2" }, cartera.Select(v => (string)v["Id"]).OrderBy(v => v));
            Assert.Equal("Galicia", (string)cartera[0]["Banco"]);

            // Lower-case "pérez" matches the mixed-case holder names, and entreDesde 150 drops the
            // 100 cheque, leaving only the 200 one.
            var filtrados = s.Llamar("ListadoValores", new { schema = s.Esquema, soloEnCartera = false, titular = "pérez", entreDesde = 150m });
            Assert.Equal("CH-007-3", (string)filtrados.Single()["Id"]);

            // Issued to the bank within the dates given
            s.Sql(@"UPDATE caja_valores SET ""DT_EMISION"" = CASE ""NO_VALOR"" WHEN 1 THEN timestamp '2024-03-01' ELSE timestamp '2024-04-15 10:00' END");
            // The end date 2024-04-15 still includes the cheques issued at 10:00 that day, so the
            // upper bound covers the whole day. The March cheque is left out.
            var emitidos = s.Llamar("ListadoValores", new { schema = s.Esquema, soloEnCartera = false, emisionDesde = new System.DateTime(2024, 4, 1), emisionHasta = new System.DateTime(2024, 4, 15) });
            Assert.Equal(new[] { "CH-007-2", "CH-007-3" }, emitidos.Select(v => (string)v["Id"]).OrderBy(v => v));
        }
    }
}
