/*
 * Checks period notes for consortium 1: saving them through the Guardar helper, loading one, and
 * listing periods labelled with their note's title or text. It also checks picking the note to
 * print and deleting a note by saving it blank.
 */
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class LiquidaGrupoPeriodosTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public LiquidaGrupoPeriodosTests(Servicio s) { this.s = s; DatosT2.Consorcio(s); }

        /// <summary>
        /// Wraps GuardarLinkPeriodo for consortium 1 and returns its bool result. The note travels
        /// as an object with Titulo, Texto and Activa.
        /// </summary>
        bool Guardar(string periodo, string titulo, string texto, bool activa) =>
            (bool)s.Llamar("GuardarLinkPeriodo", new { schema = s.Esquema, idConsorcio = 1, periodo, nota = new { Titulo = titulo, Texto = texto, Activa = activa } });

        [Fact]
        public void GuardarNotasDePeriodoYVerLaVigente()
        {
            s.Sql(@"INSERT INTO periodos (""idConsorcio"", periodo, cerrado) VALUES (1, '2023-12', true), (1, '2024-03', true)");
            Assert.True(Guardar("2023-12", "Pintura", "Se pinta el hall", true));
            Assert.True(Guardar("2024-05", "", "Corte de agua el martes", false));
            Assert.Equal("Se pinta el hall", (string)s.Llamar("CargarLinkPeriodo", new { schema = s.Esquema, idConsorcio = 1, periodo = "2023-12" })["Texto"]);

            // Newest first. A note without a title is labelled with its text, and 2024-03 has no
            // note, so only the period shows. 2024-05 is listed even though only its note exists
            // and it has no periods row.
            Assert.Equal(new[] { "2024-05 - Corte de agua el martes", "2024-03", "2023-12 - Pintura" },
                s.Llamar("ObtenerPeriodosLinks", new { schema = s.Esquema, idConsorcio = 1 }).Select(p => (string)p["Nombre"]));

            // Se imprime la última nota activa hasta el período, aunque sea del año anterior
            Assert.Equal("Pintura", (string)s.Llamar("CargarLinksImpresion", new { schema = s.Esquema, idConsorcio = 1, periodo = "2024-03" }).Single()["Titulo"]);

            // Sin título ni texto la nota se borra
            Assert.True(Guardar("2024-05", "", "", false));
            // The cast of a JSON null to string gives null, so the field is expected to be there
            // but empty.
            Assert.Null((string)s.Llamar("CargarLinkPeriodo", new { schema = s.Esquema, idConsorcio = 1, periodo = "2024-05" })["Texto"]);
        }
    }
}
