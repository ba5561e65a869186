using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class ConceptoFacturacionTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public ConceptoFacturacionTests(Servicio s) { this.s = s; DatosT2.Consorcio(s); }

        [Fact]
        public void GuardarConceptoYRepartirloEntreLasUnidades()
        {
            DatosT2.Unidad(s, 1);
            DatosT2.Unidad(s, 2);
            var concepto = new { id = -1, idconsorcio = 1, codigo = "EX", nombre = "Expensas A", modalidad = 0, idgrupo = 1, ordencalculo = 2, redondeo = 3 };
            var id = (int)s.Llamar("GuardarConceptoFacturacion", new { schema = s.Esquema, concepto })["id"];
            Assert.Equal("Expensas A", (string)s.Llamar("CargarConceptoFacturacion", new { schema = s.Esquema, idConcepto = id })["nombre"]);

            // Cada unidad del consorcio recibe su parte del concepto nuevo, en 0
            var partes = s.Llamar("CargarPorcentajesConceptos", new { schema = s.Esquema, idConsorcio = 1 });
            Assert.Equal(new[] { id, id }, partes.Select(p => (int)p["ID_CONCEPTO"]));
            Assert.Equal(new[] { 0m, 0m }, partes.Select(p => (decimal)p["PC_GRUPO"]));
            foreach (var parte in partes)
                parte["PC_GRUPO"] = (string)parte["ID_UNIDAD"] == "0001-0001" ? 60m : 40m;
            Assert.True((bool)s.Llamar("GuardarPorcentajesConceptos", new { schema = s.Esquema, porcentajes = partes }));
            Assert.Equal(new[] { 60m, 40m }, s.Llamar("CargarPorcentajesConceptos", new { schema = s.Esquema, idConsorcio = 1 })
                .OrderBy(p => (string)p["ID_UNIDAD"]).Select(p => (decimal)p["PC_GRUPO"]));

            // Un código repetido en el consorcio no se guarda: vuelve sin id
            Assert.True((int)s.Llamar("GuardarConceptoFacturacion", new { schema = s.Esquema, concepto = new { id = -1, idconsorcio = 1, codigo = "EX", nombre = "Otro" } })["id"] <= 0);
            Assert.Single(s.Llamar("CargarConceptosFacturacionConsorcio", new { schema = s.Esquema, idConsorcio = 1 }));
            // The listing gives each field under its own key
            var listado = s.Llamar("CargarConceptosFacturacionListadoConsorcio", new { schema = s.Esquema, idConsorcio = 1 }).Single();
            Assert.Equal("1 1 2 3 Grupo A", listado["idconsorcio"] + " " + listado["idgrupo"] + " " + listado["ordencalculo"] + " " + listado["redondeo"] + " " + listado["nombre_grupo"]);
        }
    }
}
