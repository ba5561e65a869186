/*
 * Checks that print styles and grid styles are stored per administration. GuardarEstilosImpresion
 * and GuardarEstilosGrilla return an empty string on success. A second save for the same
 * administration replaces the first, so loading gives font size 11 and margin 2.5, not 9 and 1.5.
 */
using Xunit;

namespace ServicioDatos.Tests
{
    public class LiquidaImpresionTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public LiquidaImpresionTests(Servicio s) { this.s = s; }

        [Fact]
        public void GuardarEstilosYCargarlos()
        {
            Assert.Equal("", (string)s.Llamar("GuardarEstilosImpresion", new { schema = s.Esquema, idAdministracion = 3, configImpresion = new { Apaisado = true, TamanoLetra = 9, MargenSuperior = 1.5m } }));
            Assert.Equal("", (string)s.Llamar("GuardarEstilosImpresion", new { schema = s.Esquema, idAdministracion = 3, configImpresion = new { Apaisado = true, TamanoLetra = 11, MargenSuperior = 2.5m } }));
            var impresion = s.Llamar("CargarEstilosImpresion", new { schema = s.Esquema, idAdministracion = 3 });
            Assert.True((bool)impresion["Apaisado"]);
            Assert.Equal(11, (int)impresion["TamanoLetra"]);
            Assert.Equal(2.5m, (decimal)impresion["MargenSuperior"]);

            // ColorFuente is sent as plain text and is expected back exactly as the same string.
            Assert.Equal("", (string)s.Llamar("GuardarEstilosGrilla", new { schema = s.Esquema, idAdministracion = 3, estilosGrilla = new { Fuente = "Arial", TamanioFuente = 10, ColorFuente = "255, 0, 0" } }));
            var grilla = s.Llamar("CargarEstilosGrilla", new { schema = s.Esquema, idAdministracion = 3 });
            Assert.Equal("Arial", (string)grilla["Fuente"]);
            Assert.Equal("255, 0, 0", (string)grilla["ColorFuente"]);
        }
    }
}
