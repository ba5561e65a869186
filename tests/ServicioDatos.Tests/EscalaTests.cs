/*
 * Checks loading salary scales whose concepts are stored as JSON text in the Data column, the
 * fallback to the current scale, and the scales combo. Three rows are seeded: an active older
 * scale, the active scale flagged Vigente, and an inactive draft whose Data is an empty JSON
 * object.
 */
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class EscalaTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public EscalaTests(Servicio s) { this.s = s; }

        [Fact]
        public void CargarEscalaYLaVigente()
        {
            s.Sql(@"INSERT INTO escalas_salariales (""Id"", ""Nombre"", ""Activa"", ""Vigente"", ""Data"") VALUES
                    (1, '2023', true, false, '{""Conceptos"":[{""Id"":4,""Nombre"":""Basico"",""Monto"":1200}]}'),
                    (2, '2024', true, true, '{""Conceptos"":[{""Id"":4,""Nombre"":""Basico"",""Monto"":1500},{""Id"":5,""Nombre"":""Plus"",""Monto"":null}]}'),
                    (3, 'Borrador', false, false, '{}')");
            var escala = s.Llamar("CargarEscala", new { schema = s.Esquema, idEscala = 1 });
            Assert.Equal(new[] { "4 Basico 1200" }, escala["Conceptos"].Select(c => c["Id"] + " " + c["Nombre"] + " " + c["Monto"]));
            // A Data of '{}' yields an empty concept list rather than an error.
            Assert.Empty(s.Llamar("CargarEscala", new { schema = s.Esquema, idEscala = 3 })["Conceptos"]);
            // idEscala 0 matches no seeded row, so the scale flagged Vigente, named 2024, is
            // expected instead.
            var vigente = s.Llamar("CargarEscalaOVigente", new { schema = s.Esquema, idEscala = 0 });
            Assert.Equal("2024", (string)vigente["Nombre"]);
            // A null Monto prints as nothing, which is why the second entry is "Plus " with a
            // trailing space.
            Assert.Equal(new[] { "Basico 1500", "Plus " }, vigente["Conceptos"].Select(c => c["Nombre"] + " " + c["Monto"]));
            // The inactive draft 3 is absent. The rows are sorted before comparing, so the check
            // does not depend on the combo's order.
            Assert.Equal(new[] { "1 False", "2 True" }, s.Llamar("EscalasCombo", new { schema = s.Esquema }).Select(e => e["ID"] + " " + e["Vigente"]).OrderBy(e => e));
        }
    }
}
