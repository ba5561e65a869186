/*
 * Seeds an administration whose database name is the test schema, then adds a second one through
 * the service, edits the seeded one, and checks both listings. The added administration gets id 8,
 * one above the seeded 7, and a database name numbered one past the schema's. The listings differ
 * in field names (Id versus ID, NombreDb versus Activo), and the added administration reports
 * Activo False.
 */
using Newtonsoft.Json.Linq;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class AdministracionesTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public AdministracionesTests(Servicio s) { this.s = s; }

        [Fact]
        public void AgregarAdministracionYGuardarLaPropia()
        {
            s.Sql(@"INSERT INTO administraciones (id, nombre, ""nombreDb"", activa) VALUES (7, 'Central', @p1, true)", s.Esquema);
            var nueva = s.Llamar("AgregarAdministracion", new { schema = s.Esquema, administracion = new { nombre = "Norte", mail = "norte@x.com" } });
            Assert.Equal(8, (int)nueva["id"]);
            // Substring(15) drops the first 15 characters of the schema name and parses the rest,
            // so with a schema named administracion_0042 the expected name is administracion_0043.
            var siguiente = string.Format("administracion_{0:0000}", int.Parse(s.Esquema.Substring(15)) + 1);
            Assert.Equal(siguiente, (string)nueva["nombreDb"]);

            // The loaded JObject is edited in place and sent back whole, so GuardarAdministracion
            // receives every field that CargarAdministracion returned.
            var propia = (JObject)s.Llamar("CargarAdministracion", new { schema = s.Esquema, idAdministracion = 7 });
            propia["razonSocial"] = "Central SA";
            Assert.True((bool)s.Llamar("GuardarAdministracion", new { schema = s.Esquema, administracion = propia }));
            Assert.Equal("Central SA", (string)s.Llamar("CargarAdministracion", new { schema = s.Esquema, idAdministracion = 7 })["razonSocial"]);

            Assert.Equal(new[] { "7 Central " + s.Esquema, "8 Norte " + siguiente },
                s.Llamar("ListadoAdministraciones", new { schema = s.Esquema }).Select(a => a["Id"] + " " + a["Nombre"] + " " + a["NombreDb"]));
            Assert.Equal(new[] { "7 Central True", "8 Norte False" },
                s.Llamar("AdministracionesCombos", new { schema = s.Esquema }).Select(a => a["ID"] + " " + a["Nombre"] + " " + a["Activo"]));
        }
    }
}
