using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class SaldosGruposTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public SaldosGruposTests(Servicio s) { this.s = s; DatosT2.Consorcio(s); }

        [Fact]
        public void AjustarSaldosPasaDeUnGrupoAOtro()
        {
            s.Sql(@"INSERT INTO liquida_grupos (id, ""CD_CONSORCIO"", ""CD_LIQUIDA_GRUPO"", ""DS_LIQUIDA_GRUPO"", principal, ""NO_ORDEN"") VALUES (2, 1, 'GB', 'Grupo B', false, 1);
                    INSERT INTO saldos_grupos (""idConsorcio"", ""idGrupo"", ""idPeriodo"", ""saldoInicio"", entradas, salidas) VALUES (1, 1, '2024-04', 800, 300, 100)");
            Assert.Equal(1000m, (decimal)s.Llamar("CargarSaldosGruposParaAjuste", new { schema = s.Esquema, idConsorcio = 1 })[0]["SaldoPrevio"]);

            var saldos = new[] { new { IdUnidad = "1", Redondeo = -150m }, new { IdUnidad = "2", Redondeo = 150m } };
            Assert.True((bool)s.Llamar("GuardarAjusteSaldosGrupos", new { schema = s.Esquema, idConsorcio = 1, saldos, cuentas = new object[0], idCaja = 1, idUsuario = 1 }));

            var grupos = s.Llamar("CargarSaldosGruposParaAjuste", new { schema = s.Esquema, idConsorcio = 1 });
            Assert.Equal(new[] { "Grupo A", "Grupo B" }, grupos.Select(g => (string)g["NombreUnidad"]));
            Assert.Equal(new[] { 850m, 150m }, grupos.Select(g => (decimal)g["SaldoPrevio"]));
            Assert.Equal(800m, (decimal)s.Llamar("CargarSaldosGrupos", new { schema = s.Esquema, idConsorcio = 1, idPeriodo = "2024-04" }).Single()["saldoInicio"]);
        }
    }
}
