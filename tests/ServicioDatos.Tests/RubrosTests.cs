/*
 * Exercises saving rubros one at a time and as a list, then reads them back through ListadoRubros,
 * ordered by section.
 */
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
            // A CD_LIQUIDA_RUBRO of 0 creates a new rubro, and the call returns the new id.
            var id1 = (int)s.Llamar("GuardarRubro", new { schema = s.Esquema, rubro = new { CD_LIQUIDA_RUBRO = 0, DS_LIQUIDA_RUBRO = "Servicios" } });
            var id2 = (int)s.Llamar("GuardarRubro", new { schema = s.Esquema, rubro = new { CD_LIQUIDA_RUBRO = 0, DS_LIQUIDA_RUBRO = "Sueldos" } });
            // The second rubro saved gets section 2, one past the first.
            Assert.Equal(2, (int)s.Llamar("CargarRubro", new { schema = s.Esquema, id = id2 })["CD_LIQUIDA_SECCION"]);

            // Moving the first rubro to section 5 puts it after the second in the listing, so the
            // order follows section, not id.
            Assert.True((bool)s.Llamar("GuardarRubros", new { schema = s.Esquema, rubros = new[] { new { CD_LIQUIDA_RUBRO = id1, CD_LIQUIDA_SECCION = 5, DS_LIQUIDA_RUBRO = "Servicios públicos" } } }));
            var lista = s.Llamar("ListadoRubros", new { schema = s.Esquema, idConsorcio = 1 });
            Assert.Equal(new[] { id2 + " Sueldos", id1 + " Servicios públicos" }, lista.Select(r => r["CD_LIQUIDA_RUBRO"] + " " + r["DS_LIQUIDA_RUBRO"]));

            // A rubro without id in the list is added
            Assert.True((bool)s.Llamar("GuardarRubros", new { schema = s.Esquema, rubros = new[] { new { CD_LIQUIDA_RUBRO = 0, CD_LIQUIDA_SECCION = 6, DS_LIQUIDA_RUBRO = "Seguros" } } }));
            // Section 6 is the highest one, so the added rubro comes last in the listing.
            Assert.Equal("Seguros", (string)s.Llamar("ListadoRubros", new { schema = s.Esquema, idConsorcio = 1 }).Last()["DS_LIQUIDA_RUBRO"]);
        }
    }
}
