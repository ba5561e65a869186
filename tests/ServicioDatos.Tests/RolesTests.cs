/*
 * Checks that the role lookups grant nothing: RolesForUser replies with a JSON null and
 * IsUserInRole replies with false.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class RolesTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public RolesTests(Servicio s) { this.s = s; }

        [Fact]
        public void RolesDeUsuarioNoDaNingunRol()
        {
            Assert.Equal(JTokenType.Null, s.Llamar("RolesForUser", new { username = "ana" }).Type);
            Assert.False((bool)s.Llamar("IsUserInRole", new { username = "ana", rolename = "Administrador" }));
        }
    }
}
