/*
 * Checks that the Version operation answers with its fixed text over POST and that the health path
 * returns OK over GET.
 */
using Xunit;

namespace ServicioDatos.Tests
{
    public class SaludTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public SaludTests(Servicio s) { this.s = s; }

        [Fact]
        public void VersionYHealthContestan()
        {
            Assert.Equal("Tito 1.0.0", (string)s.Llamar("Version", new { }));
            Assert.Equal("OK", s.Obtener("health"));
        }
    }
}
