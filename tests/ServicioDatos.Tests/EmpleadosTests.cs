/*
 * Checks that saving an employee repeatedly keeps only the last values. Three saves for supplier 3
 * switch administration 7 → 8 → 7 and then mark it inactive, so loading must give administration 7
 * and inactive.
 */
using Xunit;

namespace ServicioDatos.Tests
{
    public class EmpleadosTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public EmpleadosTests(Servicio s) { this.s = s; }

        [Fact]
        public void GuardarEmpleadoYCargarloDeSuAdministracion()
        {
            DatosT3.Administracion(s);
            Assert.True((bool)s.Llamar("GuardarEmpleado", new { schema = s.Esquema, empleado = new { id_proveedor = 3, id_administracion = 7, activo = true } }));
            Assert.True((bool)s.Llamar("GuardarEmpleado", new { schema = s.Esquema, empleado = new { id_proveedor = 3, id_administracion = 8, activo = true } }));
            Assert.True((bool)s.Llamar("GuardarEmpleado", new { schema = s.Esquema, empleado = new { id_proveedor = 3, id_administracion = 7, activo = false } }));
            // The employee is looked up by idEmpleado 3, the same number that was sent as
            // id_proveedor when saving.
            var e = s.Llamar("CargarEmpleado", new { schema = s.Esquema, idEmpleado = 3 });
            Assert.Equal(7, (int)e["id_administracion"]);
            Assert.False((bool)e["activo"]);
        }
    }
}
