/*
 * Tests the adjustment of group balances. Rounding amounts move balance from one group to another.
 * A collection split in the financial settlement raises each group only by its share. A gain
 * larger than the cash sent is booked as matching income and expense movements in the cash box.
 * DatosT2.Consorcio seeds the consorcio before each fact.
 */
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class SaldosGruposTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public SaldosGruposTests(Servicio s) { this.s = s; DatosT2.Consorcio(s); }

        [Fact]
        public void AjustarSaldosPasaDeUnGrupoAOtro()
        {
            s.Sql(@"INSERT INTO liquida_grupos (id, ""CD_CONSORCIO"", ""CD_LIQUIDA_GRUPO"", ""DS_LIQUIDA_GRUPO"", principal, ""NO_ORDEN"") VALUES (2, 1, 'GB', 'Grupo B', false, 1);
                    INSERT INTO saldos_grupos (""idConsorcio"", ""idGrupo"", ""idPeriodo"", ""saldoInicio"", entradas, salidas) VALUES (1, 1, '2024-04', 800, 300, 100)");
            // SaldoPrevio is the closing balance of the last period: 800 start + 300 entries - 100
            // exits = 1000.
            Assert.Equal(1000m, (decimal)s.Llamar("CargarSaldosGruposParaAjuste", new { schema = s.Esquema, idConsorcio = 1 })[0]["SaldoPrevio"]);

            // The Redondeo amounts sum to zero and move 150 from the first group to the second:
            // 1000 - 150 = 850 and 0 + 150 = 150.
            var saldos = new[] { new { IdUnidad = "1", Redondeo = -150m }, new { IdUnidad = "2", Redondeo = 150m } };
            Assert.True((bool)s.Llamar("GuardarAjusteSaldosGrupos", new { schema = s.Esquema, idConsorcio = 1, saldos, cuentas = new object[0], idCaja = 1, idUsuario = 1 }));

            var grupos = s.Llamar("CargarSaldosGruposParaAjuste", new { schema = s.Esquema, idConsorcio = 1 });
            Assert.Equal(new[] { "Grupo A", "Grupo B" }, grupos.Select(g => (string)g["NombreUnidad"]));
            Assert.Equal(new[] { 850m, 150m }, grupos.Select(g => (decimal)g["SaldoPrevio"]));
            // The adjustment leaves the 2024-04 row itself untouched, so its saldoInicio is still
            // 800.
            Assert.Equal(800m, (decimal)s.Llamar("CargarSaldosGrupos", new { schema = s.Esquema, idConsorcio = 1, idPeriodo = "2024-04" }).Single()["saldoInicio"]);

            // Una cobranza de 4000 repartida 1000/3000 en la liquidación financiera cuenta solo por su reparto.
            var unidad = DatosT2.Unidad(s, 1, 4000m);
            DatosT2.Cobrar(s, DatosT2.Pendientes(s, unidad), 4000m, 4000m, unidad);
            // The collection is picked out of the settlement's income rows by its total of 4000.
            // The grupo_1 and grupo_2 keys set next carry the per-group split that is saved back.
            var cobranza = s.Llamar("CargarLiquidacionFinanciera", new { schema = s.Esquema, idConsorcio = 1, idPeriodo = "2024-05", impresion = false })["Ingresos"].Single(i => (decimal)i["total"] == 4000m);
            cobranza["grupo_1"] = 1000m;
            cobranza["grupo_2"] = 3000m;
            Assert.True((bool)s.Llamar("GuardarLiquidacionExpensas", new { schema = s.Esquema, idConsorcio = 1, idPeriodo = "2024-05", egresos = new object[0], ingresos = new[] { cobranza }, config = (object)null }));
            // Each group rises only by its share of the split: 850 + 1000 = 1850 and 150 + 3000 =
            // 3150.
            Assert.Equal(new[] { 1850m, 3150m }, s.Llamar("CargarSaldosGruposParaAjuste", new { schema = s.Esquema, idConsorcio = 1 }).Select(g => (decimal)g["SaldoPrevio"]));

            // A gain larger than the income sent
            saldos = new[] { new { IdUnidad = "1", Redondeo = 175m } };
            // Only 100 in cash is sent against a gain of 175, which leaves a 75 gap.
            var cuentas = new[] { new { Id = "EF-000-0", Tipo = "EF", Caja = 1, Monto = 100m, Vencimiento = System.DateTime.Today, Titular = "Caja" } };
            // The call is expected to succeed even though the cash sent falls short of the gain.
            Assert.True((bool)s.Llamar("GuardarAjusteSaldosGrupos", new { schema = s.Esquema, idConsorcio = 1, saldos, cuentas, idCaja = 1, idUsuario = 1 }));
            // The 75 of cash that covers the gap enters and leaves the box
            Assert.Equal(175m, (decimal)s.Valor(@"SELECT sum(v.""VL_IMPORTE"") FROM caja_movim_valores v JOIN movimientos m ON m.id = v.""ID_MOVIM"" WHERE m.descripcion LIKE '%Ingreso' AND m.total = 175"));
            Assert.Equal(75m, (decimal)s.Valor(@"SELECT sum(v.""VL_IMPORTE"") FROM caja_movim_valores v JOIN movimientos m ON m.id = v.""ID_MOVIM"" WHERE m.descripcion LIKE '%Egreso' AND m.total = 75"));
        }
    }
}
