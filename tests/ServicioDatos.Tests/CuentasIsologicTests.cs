using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class CuentasIsologicTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public CuentasIsologicTests(Servicio s) { this.s = s; }

        string Cuenta(int idConsorcio, int idCuenta) => (string)s.Llamar("ObtenerCuentaConsorcio", new { schema = s.Esquema, idConsorcio, idCuenta })["DS_LIQUIDA_SUBRUBRO"];

        [Fact]
        public void GuardarCuentaDelConsorcioSobreLasCompartidas()
        {
            s.Sql(@"INSERT INTO cuentas (""CD_LIQUIDA_SUBRUBRO"", ""idConsorcio"", ""DS_LIQUIDA_SUBRUBRO"") VALUES (5, -1, 'Luz'), (5, 3, 'Luz edificio'), (6, -1, 'Gas'), (10002, -1, 'Redondeo');
                    INSERT INTO cuentas_tipo (id, nombre) VALUES (1, 'Gastos')");
            var rubro = (int)s.Llamar("GuardarRubro", new { schema = s.Esquema, rubro = new { CD_LIQUIDA_RUBRO = 0, DS_LIQUIDA_RUBRO = "Servicios" } });
            Assert.Equal(0, (int)s.Llamar("GuardarCuenta", new { schema = s.Esquema, cuenta = new { CD_LIQUIDA_SUBRUBRO = -1, idConsorcio = 3, DS_LIQUIDA_SUBRUBRO = "Agua", LG_LIQ_TOTAL_PROVEEDOR = true, LG_LIQ_TOTAL_SUBRUBRO = true,
                CD_TIPO_CUENTA = 1, CD_LIQUIDA_RUBRO = rubro } }));
            Assert.Equal(0, (int)s.Llamar("GuardarCuenta", new { schema = s.Esquema, cuenta = new { CD_LIQUIDA_SUBRUBRO = -1, idConsorcio = 3, DS_LIQUIDA_SUBRUBRO = "Cable", CD_TIPO_CUENTA = 2, LG_ANULADO = true } }));
            // A name another account already has is refused.
            Assert.Equal(1, (int)s.Llamar("GuardarCuenta", new { schema = s.Esquema, cuenta = new { CD_LIQUIDA_SUBRUBRO = -1, idConsorcio = 3, DS_LIQUIDA_SUBRUBRO = "Gas" } }));

            var agua = s.Llamar("ObtenerCuentaConsorcio", new { schema = s.Esquema, idConsorcio = 3, idCuenta = 7 });
            Assert.Equal("Agua False", agua["DS_LIQUIDA_SUBRUBRO"] + " " + agua["LG_LIQ_TOTAL_SUBRUBRO"]);
            Assert.Equal("Luz edificio", Cuenta(3, 5));
            Assert.Equal("Luz", Cuenta(4, 5));
            Assert.Equal(new[] { "[Todas]", "Agua", "Cable", "Gas", "Luz edificio", "Redondeo" },
                s.Llamar("CuentasCombos", new { schema = s.Esquema, idConsorcio = 3, tipoCuenta = "", mostrarTodas = true }).Select(c => (string)c["DS_LIQUIDA_SUBRUBRO"]));
            // By account type, and the rubro's name; a cancelled account only when asked for
            Assert.Equal(new[] { "Agua", "Cable" }, s.Llamar("CuentasCombos", new { schema = s.Esquema, idConsorcio = 3, tipoCuenta = "2,1", mostrarTodas = false }).Select(c => (string)c["DS_LIQUIDA_SUBRUBRO"]));
            Assert.Equal(new[] { "7 Agua Servicios", "5 Luz edificio " },
                s.Llamar("CuentasConRubro", new { schema = s.Esquema, idConsorcio = 3, mostrarAnuladas = false, mostrarSoloEditadas = true }).Select(c => c["CD_LIQUIDA_SUBRUBRO"] + " " + c["DS_LIQUIDA_SUBRUBRO"] + " " + c["DS_LIQUIDA_RUBRO"]));
            Assert.Equal(new[] { "Agua", "Cable", "Luz edificio" },
                s.Llamar("CuentasConRubro", new { schema = s.Esquema, idConsorcio = 3, mostrarAnuladas = true, mostrarSoloEditadas = true }).Select(c => (string)c["DS_LIQUIDA_SUBRUBRO"]));
            Assert.Equal(new[] { "[Todas]", "Gastos" }, s.Llamar("CargarCuentasTipo", new { schema = s.Esquema, mostrarTodas = true }).Select(t => (string)t["nombre"]));

            Assert.True((bool)s.Llamar("EliminarCuentaConsorcio", new { schema = s.Esquema, idCuenta = 5, idConsorcio = 3 }));
            Assert.Equal("Luz", Cuenta(3, 5));
        }
    }
}
