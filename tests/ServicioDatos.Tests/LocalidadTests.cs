/*
 * Checks that GuardarLocalidad with id -1 creates a locality and with its id edits it. It also
 * checks that the listing for country 1 takes the province name from country 1's row, though
 * province 5 also exists under country 2.
 */
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class LocalidadTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public LocalidadTests(Servicio s) { this.s = s; }

        [Fact]
        public void GuardarLocalidadYListarlaConSuProvincia()
        {
            s.Sql("INSERT INTO provincias (\"CD_PAIS\", \"CD_PROVINCIA\", \"DS_PROVINCIA\") VALUES (1, 5, 'Córdoba'), (2, 5, 'Otra')");
            var id = (int)s.Llamar("GuardarLocalidad", new { schema = s.Esquema, idProvincia = 5, idLocalidad = -1, nombre = "Rio Cuarto", abreviatura = "RC" });
            Assert.Equal(id, (int)s.Llamar("GuardarLocalidad", new { schema = s.Esquema, idProvincia = 5, idLocalidad = id, nombre = "Río Cuarto", abreviatura = "RIV" }));

            var l = s.Llamar("LocalidadesListado", new { schema = s.Esquema, pais = 1, provincia = -1 }).Single();
            Assert.Equal("Río Cuarto", (string)l["DS_LOCALIDAD"]);
            Assert.Equal("Córdoba", (string)l["NombreProvincia"]);
            // The edited abbreviation RIV is the one loaded, not the first one saved.
            Assert.Equal("RIV", (string)s.Llamar("CargarLocalidad", new { schema = s.Esquema, idLocalidad = id })["DS_LOCALIDAD_ABREVIATURA"]);
        }
    }
}
