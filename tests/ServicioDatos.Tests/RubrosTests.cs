using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class RubrosTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public RubrosTests(Servicio s) { this.s = s; }

        [Fact]
        public void GuardarRubrosNumeraSeccionesYListaPorSeccion()
        {
            var id1 = (int)s.Llamar("GuardarRubro", new { schema = s.Esquema, rubro = new { CD_LIQUIDA_RUBRO = 0 } });
            var id2 = (int)s.Llamar("GuardarRubro", new { schema = s.Esquema, rubro = new { CD_LIQUIDA_RUBRO = 0 } });
            Assert.Equal(2, (int)s.Llamar("CargarRubro", new { schema = s.Esquema, id = id2 })["CD_LIQUIDA_SECCION"]);

            Assert.True((bool)s.Llamar("GuardarRubros", new { schema = s.Esquema, rubros = new[] { new { CD_LIQUIDA_RUBRO = id1, CD_LIQUIDA_SECCION = 5 } } }));
            var lista = s.Llamar("ListadoRubros", new { schema = s.Esquema, idConsorcio = 1 });
            Assert.Equal(new[] { id2, id1 }, lista.Select(r => (int)r["CD_LIQUIDA_RUBRO"]));
        }
    }
}
