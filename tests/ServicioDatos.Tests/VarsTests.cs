/*
 * Checks the lookups behind the desktop view: the id length of a consorcio's units, cheques still
 * in portfolio, and supplier vouchers with an open balance.
 */
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class VarsTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public VarsTests(Servicio s) { this.s = s; }

        [Fact]
        public void EscritorioMuestraChequesEnCarteraYComprobantesConSaldo()
        {
            s.Sql("INSERT INTO unidades (\"ID_UNIDAD\", \"CD_CONSORCIO\") VALUES ('0005-01-001', 5)");
            // The length comes from the stored id "0005-01-001", which has 11 characters.
            Assert.Equal(11, (int)s.Llamar("LargoIdUnidad", new { schema = s.Esquema, idConsorcio = 5 }));

            s.Sql(@"INSERT INTO caja_valores (""ID_VALOR"", ""CD_VALOR"", ""CD_VALOR_ESTADO"", ""NO_VALOR"", ""VL_IMPORTE"", ""DT_VENCE"") VALUES
                    ('CH-007-1', 'CH', 'P', 1, 100, now()), ('CH-007-2', 'CH', 'E', 2, 300, now())");
            // Only the cheque in state P is listed, and the one in state E is left out.
            Assert.Equal("CH-007-1", (string)s.Llamar("ObtenerChequesParaEscritorio", new { schema = s.Esquema }).Single()["ID_VALOR"]);

            s.Sql(@"INSERT INTO proveed (""CD_PROVEEDOR"", ""DS_PROVEED_NOMBRE"") VALUES (4, 'Gas SA');
                    INSERT INTO proveed_cbtes (""ID_CBTE"", ""CD_PROVEEDOR"", ""DT_VENCE"") VALUES (10, 4, now()), (11, 4, now());
                    INSERT INTO proveed_cbtes_detalle (""ID_CBTE"", ""NO_LINEA"", ""VL_IMPORTE"", ""VL_SALDO"") VALUES (10, 0, 90, 60), (10, 1, 40, 40), (11, 0, 50, 0)");
            // Voucher 11 has zero balance and is left out. Voucher 10's line balances add up to 60
            // + 40 = 100.
            var cbte = s.Llamar("ObtenerComprobantesParaEscritorio", new { schema = s.Esquema }).Single();
            Assert.Equal(10, (int)cbte["ID_CBTE"]);
            Assert.Equal(100m, (decimal)cbte["VL_SALDO"]);
        }
    }
}
