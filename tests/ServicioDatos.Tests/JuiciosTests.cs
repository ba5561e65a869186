/*
 * Checks that saving a lawsuit twice builds a history. The first save, with id -1, creates it and
 * returns id 1, and the second save of that id returns the same id. The history then holds two
 * lines, and the listing shows only the latest line, 1, with its inactive state.
 */
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class JuiciosTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public JuiciosTests(Servicio s) { this.s = s; }

        [Fact]
        public void GuardarJuicioDosVecesDejaHistorialYCargaLaUltimaLinea()
        {
            var id = (int)s.Llamar("GuardarJuicio", new { schema = s.Esquema, juicio = new { id = -1, linea = 0, tipo = 1, id_consorcio = 4, activo = true } });
            Assert.Equal(1, id);
            Assert.Equal(1, (int)s.Llamar("GuardarJuicio", new { schema = s.Esquema, juicio = new { id, linea = 0, tipo = 1, id_consorcio = 4, activo = false } }));

            Assert.Equal(2, s.Llamar("CargarHistorialJuicio", new { schema = s.Esquema, idJuicio = id }).Count());
            var j = s.Llamar("CargarJuicios", new { schema = s.Esquema, idConsorcio = 4, activos = false, tipo = 1 }).Single();
            Assert.Equal(1, (int)j["linea"]);
            Assert.False((bool)j["activo"]);
            // With activos true, the inactive latest line hides the lawsuit entirely.
            Assert.Empty(s.Llamar("CargarJuicios", new { schema = s.Esquema, idConsorcio = 4, activos = true, tipo = 1 }));
        }
    }
}
