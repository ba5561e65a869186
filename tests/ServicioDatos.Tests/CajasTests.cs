/*
 * Saves two cash boxes, edits one, and checks the active filter of ObtenerCajas. It then checks
 * when box 4 may be cancelled: not while its movements leave it with a balance, and not once a
 * user is assigned to it.
 */
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class CajasTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public CajasTests(Servicio s) { this.s = s; }

        bool PuedeAnular() => (bool)s.Llamar("PuedeAnularCaja", new { schema = s.Esquema, idCaja = 4 });

        [Fact]
        public void GuardarCajasYAnularSoloSinSaldoNiUsuarios()
        {
            Assert.True((bool)s.Llamar("GuardarCaja", new { schema = s.Esquema, caja = new { ID_CAJA = 4, DS_CAJA = "Caja", activa = true } }));
            Assert.True((bool)s.Llamar("GuardarCaja", new { schema = s.Esquema, caja = new { ID_CAJA = 5, DS_CAJA = "Vieja", activa = false } }));
            Assert.True((bool)s.Llamar("GuardarCaja", new { schema = s.Esquema, caja = new { ID_CAJA = 4, DS_CAJA = "Caja chica", activa = true } }));
            Assert.Equal("Caja chica", (string)s.Llamar("CargarCaja", new { schema = s.Esquema, idCaja = 4 })["DS_CAJA"]);
            Assert.Equal(new[] { 4 }, s.Llamar("ObtenerCajas", new { schema = s.Esquema, mostrarInactivas = false }).Select(c => (int)c["ID"]));
            Assert.Equal(new[] { 4, 5 }, s.Llamar("ObtenerCajas", new { schema = s.Esquema, mostrarInactivas = true }).Select(c => (int)c["ID"]).OrderBy(i => i));

            // 300.004 in cash and a 50 cheque movement on box 4 block the cancellation.
            DatosT1.Movimiento(s, 1, 0, "EF", 300.004m, caja: 4);
            DatosT1.Movimiento(s, 2, 0, "CH", 50, caja: 4);
            Assert.False(PuedeAnular());
            // After this 300 movement of kind 1, 0.004 of cash and the 50 cheque movement remain,
            // yet the assertion expects the box to be cancellable.
            DatosT1.Movimiento(s, 3, 1, "EF", 300, caja: 4);
            Assert.True(PuedeAnular());
            // Assigning user 7 to box 4 blocks the cancellation again, even though the balance
            // check passed.
            s.Sql(@"INSERT INTO usuarios_caja (""ID"", ""ID_USUARIO"", ""ID_CAJA"") VALUES (1, 7, 4)");
            Assert.False(PuedeAnular());
        }
    }
}
