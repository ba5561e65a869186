/*
 * Saves bank accounts, saving account 12 twice to check that a second save with the same
 * CD_BANCO_CUENTA updates it. It then loads accounts by id, by consortium and as a full list.
 */
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class BancosCuentasTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public BancosCuentasTests(Servicio s) { this.s = s; }

        bool Guardar(object cuenta) => (bool)s.Llamar("GuardarBancosCuentas", new { schema = s.Esquema, cuenta });

        [Fact]
        public void GuardarCuentasYCargarLaDelConsorcio()
        {
            Assert.True(Guardar(new { CD_BANCO_CUENTA = 12, DS_BANCO_CUENTA_NOMBRE = "Galicia CC", DS_BANCO_CUENTA_TITULAR = "Consorcio", CD_CONSORCIO_ASOCIADO = 3, LG_ANULADO = false }));
            Assert.True(Guardar(new { CD_BANCO_CUENTA = 11, DS_BANCO_CUENTA_NOMBRE = "Andes CA", CD_CONSORCIO_ASOCIADO = 3, LG_ANULADO = true }));
            Assert.True(Guardar(new { CD_BANCO_CUENTA = 12, DS_BANCO_CUENTA_NOMBRE = "Galicia CC", DS_BANCO_CUENTA_TITULAR = "Consorcio Plaza", CD_CONSORCIO_ASOCIADO = 3, LG_ANULADO = false }));

            Assert.Equal("Consorcio Plaza", (string)s.Llamar("CargarCuentaBancaria", new { schema = s.Esquema, idCuenta = 12 })["DS_BANCO_CUENTA_TITULAR"]);
            // Consortium 3 has accounts 11 and 12, and the expected one is 12, the one not marked
            // LG_ANULADO.
            Assert.Equal(12, (int)s.Llamar("CargarCuentaBancariaDeConsorcio", new { schema = s.Esquema, idConsorcio = 3 })["CD_BANCO_CUENTA"]);
            // Account 11, though marked LG_ANULADO, is still listed. The list comes in id order
            // even though 12 was saved first.
            Assert.Equal(new[] { 11, 12 }, s.Llamar("ListaCuentasBancarias", new { schema = s.Esquema }).Select(c => (int)c["CD_BANCO_CUENTA"]));
        }
    }
}
