/*
 * Loads one cheque both by its text key ID_VALOR and by its numeric id, and checks that each
 * lookup returns fields of that row.
 */
using Xunit;

namespace ServicioDatos.Tests
{
    public class ValoresDataTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public ValoresDataTests(Servicio s) { this.s = s; }

        [Fact]
        public void CargarChequePorClaveYPorId()
        {
            s.Sql("INSERT INTO caja_valores (id, \"ID_VALOR\", \"CD_VALOR\", \"CD_VALOR_ESTADO\", \"NO_VALOR\", \"VL_IMPORTE\") VALUES (41, 'CH-007-123', 'CH', 'P', 123, 850.5)");
            Assert.Equal(850.5m, (decimal)s.Llamar("CargarValor", new { schema = s.Esquema, idValor = "CH-007-123" })["VL_IMPORTE"]);
            Assert.Equal("CH-007-123", (string)s.Llamar("CargarValorPorId", new { schema = s.Esquema, idCheque = 41 })["ID_VALOR"]);
        }
    }
}
