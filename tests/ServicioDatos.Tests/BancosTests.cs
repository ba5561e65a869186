/*
 * Saving bank "007" a second time replaces its name, and CargarBanco returns the newer "Banco
 * Galicia" instead of the first name.
 */
using Xunit;

namespace ServicioDatos.Tests
{
    public class BancosTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public BancosTests(Servicio s) { this.s = s; }

        [Fact]
        public void GuardarBancoYCargarlo()
        {
            Assert.True((bool)s.Llamar("GuardarBanco", new { schema = s.Esquema, banco = new { CD_BANCO = "007", DS_BANCO_NOMBRE = "Galicia" } }));
            Assert.True((bool)s.Llamar("GuardarBanco", new { schema = s.Esquema, banco = new { CD_BANCO = "007", DS_BANCO_NOMBRE = "Banco Galicia" } }));
            Assert.Equal("Banco Galicia", (string)s.Llamar("CargarBanco", new { schema = s.Esquema, codigo = "007" })["DS_BANCO_NOMBRE"]);
        }
    }
}
