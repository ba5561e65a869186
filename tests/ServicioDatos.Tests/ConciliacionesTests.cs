using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class ConciliacionesTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public ConciliacionesTests(Servicio s) { this.s = s; }

        [Fact]
        public void ConciliarYListarConSaldos()
        {
            DatosT1.Movimiento(s, 301, 0, "BD", 1000, cuenta: 12, periodo: "2024-02", conciliado: true);
            DatosT1.Movimiento(s, 302, 0, "BD", 200, cuenta: 12);
            DatosT1.Movimiento(s, 303, 1, "BD", 50, cuenta: 12);
            DatosT1.Movimiento(s, 304, 0, "BD", 70, cuenta: 13);

            // One unmatched value (304 is of another account) saves nothing.
            Assert.False((bool)s.Llamar("GuardarConciliaciones", new { schema = s.Esquema, cuenta = 12, conciliaciones = new[] {
                new { Id = 303, IdValor = "BD-303", Conciliado = true, Comentario = "" }, new { Id = 304, IdValor = "BD-304", Conciliado = true, Comentario = "" } } }));
            Assert.True((bool)s.Llamar("GuardarConciliaciones", new { schema = s.Esquema, cuenta = 12, conciliaciones = new[] {
                new { Id = 302, IdValor = "BD-302", Conciliado = true, Comentario = "extracto 3" } } }));

            var listado = s.Llamar("ListadoConciliaciones", new { schema = s.Esquema, cuenta = 12, periodoDesde = "2024-03", periodoHasta = "2024-03", estado = (bool?)null });
            Assert.Equal(1000m, (decimal)listado["SaldoAnterior"]);
            Assert.Equal(1000m, (decimal)listado["SaldoConciliadoAnterior"]);
            Assert.Equal(1200m, (decimal)listado["SaldoConciliadoFinal"]);
            Assert.Equal(new[] { "302 1200 True extracto 3", "303 1150 False " },
                listado["Conciliaciones"].Select(c => c["Id"] + " " + (decimal)c["Saldo"] + " " + c["Conciliado"] + " " + c["Comentario"]));
            var pendientes = s.Llamar("ListadoConciliacionesSinSaldos", new { schema = s.Esquema, cuenta = 12, periodoDesde = "2024-03", periodoHasta = "2024-03", estado = false });
            Assert.Equal(new[] { "303 1150" }, pendientes.Select(c => c["Id"] + " " + (decimal)c["Saldo"]));

            // Without periodoDesde the listing starts at the first movement: nothing comes before it.
            var desdeElInicio = s.Llamar("ListadoConciliaciones", new { schema = s.Esquema, cuenta = 12, periodoDesde = "", periodoHasta = "2024-03", estado = (bool?)null });
            Assert.Equal(0m, (decimal)desdeElInicio["SaldoAnterior"]);
            Assert.Equal(0m, (decimal)desdeElInicio["SaldoConciliadoAnterior"]);
            Assert.Equal(1200m, (decimal)desdeElInicio["SaldoConciliadoFinal"]);
            var sinPeriodo = s.Llamar("ListadoConciliacionesSinSaldos", new { schema = s.Esquema, cuenta = 12, periodoDesde = (string)null, periodoHasta = (string)null, estado = (bool?)null });
            Assert.Equal(new[] { "301 1000", "302 1200", "303 1150" }, sinPeriodo.Select(c => c["Id"] + " " + (decimal)c["Saldo"]));
        }
    }
}
