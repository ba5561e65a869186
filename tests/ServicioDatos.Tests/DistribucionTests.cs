/*
 * Checks how a generated expense for a building is split across its units by the percentages in
 * liquida_grupo_unidades. It also checks how collections, voided collections and concepts with no
 * group setup show up in the distribution loaded for the period. The constructor seeds the
 * consortium through DatosT2. The test then adds units, one expense of 1500, a collection of 400,
 * a voiding and a fourth unit, reloading the distribution after each change.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class DistribucionTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public DistribucionTests(Servicio s) { this.s = s; DatosT2.Consorcio(s); }

        [Fact]
        public void ExpensaGeneradaSeRepartePorLosPorcentajesDeCadaUnidad()
        {
            DatosT2.Unidad(s, 1);
            DatosT2.Unidad(s, 2);
            DatosT2.Unidad(s, 3);
            s.Sql(@"INSERT INTO conceptosfacturacion (id, idconsorcio, codigo, nombre) VALUES (10, 1, 'EX', 'Expensas');
                    INSERT INTO liquida_grupo_unidades (""CD_CONSORCIO"", ""ID_CONCEPTO"", ""ID_UNIDAD"", ""PC_GRUPO"") VALUES (1, 10, '0001-0001', 60), (1, 10, '0001-0002', 40), (1, 10, '0001-0003', 0)");
            var expensas = new[] { new { IdConsorcio = 1, IdGrupo = 1, IdConcepto = 10, IdPeriodo = "2024-05", Monto = 1500m, Vencimiento = new DateTime(2024, 6, 10) } };
            // A single row comes back, and its ID is expected to be 10, the concept inserted
            // above.
            Assert.Equal(10, (int)s.Llamar("GenerarComprobantesExpensas", new { schema = s.Esquema, expensas, idUsuario = 1 }).Single()["ID"]);

            var recibo = int.Parse(DatosT2.Cobrar(s, DatosT2.Pendientes(s, "0001-0001"), 400m, 400m, "0001-0001"));

            // Kept as a function so the same query can be rerun after the voiding and after adding
            // unit 4. Rows are keyed by idUnidad, so a repeated unit id would make ToDictionary
            // throw.
            Func<Dictionary<string, JToken>> distribucion = () => s.Llamar("CargarDistribucion", new { schema = s.Esquema, idConsorcio = 1, idPeriodo = "2024-05" })["Lineas"].ToDictionary(l => (string)l["idUnidad"]);
            var lineas = distribucion();
            // Worked split: 1500 × 60% = 900 for unit 1 and 1500 × 40% = 600 for unit 2. Unit 3,
            // at 0%, gets a null value rather than a zero.
            Assert.Equal(900m, (decimal)lineas["0001-0001"]["idConcepto_10"]);
            Assert.Equal(600m, (decimal)lineas["0001-0002"]["idConcepto_10"]);
            Assert.Null(lineas["0001-0003"]["idConcepto_10"]);
            Assert.Equal(40m, (decimal)lineas["0001-0002"]["pctConcepto_10"]);
            // Lo cobrado en el período va a la columna del grupo y baja el saldo al cierre
            Assert.Equal(400m, (decimal)lineas["0001-0001"]["colGrupo_1"]);
            // Closing balances: 900 − 400 collected = 500 for unit 1, 600 untouched for unit 2 and
            // 0 for unit 3. The comparison relies on the lines keeping the order in which they
            // were returned.
            Assert.Equal(new[] { 500m, 600m, 0m }, lineas.Values.Select(l => (decimal)l["SaldoAlCierre"]));

            // Anulada la cobranza, ni ella ni su contramovimiento cuentan como cobrado
            var movimiento = (int)s.Llamar("ReporteCobranza", new { schema = s.Esquema, consorcio = 1, periodo = "2024-05", usuario = 0, mostrar_anulados = true })
                .Single(c => (int)c["IdRecibo"] == recibo)["IdMovimiento"];
            Assert.Equal(0, (int)s.Llamar("AnularCobranza", new { schema = s.Esquema, idMovimiento = movimiento, idUsuario = 1, idCaja = 1 }));
            lineas = distribucion();
            Assert.Null(lineas["0001-0001"]["colGrupo_1"]);
            // Back to the full 900, since the voided collection no longer lowers the balance.
            Assert.Equal(900m, (decimal)lineas["0001-0001"]["SaldoAlCierre"]);

            // Dos conceptos sin configuración de grupo van a débitos una sola vez cada uno
            DatosT2.Unidad(s, 4, 100m, 200m);
            // Unit 4 is created with receipts of 100 and 200, and this update gives them the
            // concepts 11 and 12, neither of which has group rows.
            s.Sql(@"UPDATE unidades_cbtes SET ""idConcepto"" = CASE WHEN ""VL_TOTAL"" = 100 THEN 11 ELSE 12 END WHERE ""ID_UNIDAD"" = '0001-0004'");
            // 100 + 200 = 300, so each ungrouped receipt is counted exactly once.
            Assert.Equal(300m, (decimal)distribucion()["0001-0004"]["SaldoAlCierre"]);
        }
    }
}
