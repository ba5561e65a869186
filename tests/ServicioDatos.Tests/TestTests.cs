/*
 * Checks that the Test operation answers with its fixed greeting text.
 */
using Xunit;

namespace ServicioDatos.Tests
{
    public class TestTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public TestTests(Servicio s) { this.s = s; }

        [Fact]
        public void TestContesta()
        {
            Assert.Equal("Hola che", (string)s.Llamar("Test", new { schema = s.Esquema }));
        }
    }
}
