/*
 * Checks listings and reports over box movements, along with period notes and unidentified
 * deposits. The constructor seeds a box, a consortium and a supplier through DatosT4. Tests create
 * movements with DatosT4.MovimientoVario and void some with AnularMovimiento. They then compare
 * the listings with and without voided rows, the report grouped by movement, the latest note per
 * period, and the deposits entered without a consortium.
 */
using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class MovimientosporcuentasTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public MovimientosporcuentasTests(Servicio s) { this.s = s; DatosT4.CajaConsorcioYProveedor(s); }

        [Fact]
        public void ListadoDeLaCajaSinAnuladosDejaFueraElAnuladoYSuContramovimiento()
        {
            DatosT4.MovimientoVario(s, 0, "Alquiler cochera", 12, 100m);
            var multa = DatosT4.MovimientoVario(s, 0, "Multa por ruidos", 13, 40m);
            Assert.Equal("", (string)s.Llamar("AnularMovimiento", new { schema = s.Esquema, idMov1 = multa, idMov2 = -1, idUsuario = 1 }));

            // Filter for today's cash ("EF") movements of box 1. The empty strings and -1 values
            // leave the remaining criteria open, as the row counts below show.
            var filtro = new { schema = s.Esquema, idPeriodo = "", idPeriodoHasta = "", fechaDesde = DateTime.Today.ToString("yyyy-MM-dd"), fechaHasta = DateTime.Today.ToString("yyyy-MM-dd"),
                cdValor = "EF", tipoMov = 0, paramSort = "", origenMov = "", idUsuario = -1, idCuenta = -1, idCaja = 1 };
            // Three rows are expected: the voided fine and its countermovement are included. The
            // listing without voided rows keeps only the rent.
            Assert.Equal(3, s.Llamar("ListadoMovimientosPorCuenta", filtro).Count());
            var vivo = s.Llamar("ListadoMovimientosPorCuentaSinAnulados", filtro).Single();
            Assert.Equal("Alquiler cochera", (string)vivo["descripcion"]);
            Assert.Equal(100m, (decimal)vivo["ingreso"]);
        }

        [Fact]
        public void ReporteDeMovimientosJuntaLineasYValoresPorMovimiento()
        {
            var cochera = DatosT4.MovimientoVario(s, 0, "Alquiler cochera", 12, 100m);
            var atrasada = DatosT4.MovimientoVario(s, 0, "Expensa atrasada", 12, 60m);
            // Every movement is first put in period 2024-05, and then the late one alone is moved
            // back to 2024-04.
            s.Sql(@"UPDATE movimientos SET ""idPeriodoCaja"" = '2024-05'");
            // A movement of an earlier period than the one in course keeps its lines.
            s.Sql(@"UPDATE movimientos SET ""idPeriodoCaja"" = '2024-04' WHERE id = @p1; UPDATE movimientos_detalle SET ""idPeriodo"" = '2024-04' WHERE ""idMovimiento"" = @p1", atrasada);
            // The report is keyed by movement id as a string, and each key holds the rows joining
            // that movement's lines and values.
            var reporte = s.Llamar("CargarReporteMovimientos", new { schema = s.Esquema, ids = new[] { cochera, atrasada }, idValor = "" });
            // Exactly one row, since this movement has one line paid with one cash value.
            var fila = reporte[cochera.ToString()].Single();
            Assert.Equal("Alquiler cochera", (string)fila["Movimiento"]);
            Assert.Equal("EF", (string)fila["CD_VALOR"]);
            Assert.Equal(100m, (decimal)fila["VL_IMPORTE"]);
            var anterior = reporte[atrasada.ToString()].Single();
            Assert.Equal("Expensa atrasada", (string)anterior["Movimiento"]);
            Assert.Equal(60m, (decimal)anterior["VL_IMPORTE"]);
        }

        [Fact]
        public void NotaDelPeriodoGuardaLaUltimaYTituloEnElCombo()
        {
            Assert.True((bool)s.Llamar("GuardarNotaPeriodo", new { schema = s.Esquema, idConsorcio = 1, periodo = "2024-05", nota = new { Titulo = "Pintura", Texto = "Se pinta el hall" } }));
            // The second save for the same consortium and period replaces the title, and the combo
            // labels the period as "period - title".
            Assert.True((bool)s.Llamar("GuardarNotaPeriodo", new { schema = s.Esquema, idConsorcio = 1, periodo = "2024-05", nota = new { Titulo = "Pintura y ascensor", Texto = "Se pinta el hall" } }));
            Assert.Equal("Pintura y ascensor", (string)s.Llamar("CargarNotaPeriodo", new { schema = s.Esquema, idConsorcio = 1, periodo = "2024-05" })["Titulo"]);
            Assert.Equal("2024-05 - Pintura y ascensor", (string)s.Llamar("ObtenerPeriodosNotas", new { schema = s.Esquema, idConsorcio = 1 }).Single()["Nombre"]);

            // A stored record without extra data takes the note too
            s.Sql("INSERT INTO notas_periodo (consorcio, periodo) VALUES (1, '2024-06')");
            Assert.True((bool)s.Llamar("GuardarNotaPeriodo", new { schema = s.Esquema, idConsorcio = 1, periodo = "2024-06", nota = new { Titulo = "Ascensor", Texto = "Se cambia el motor" } }));
            Assert.Equal("Ascensor", (string)s.Llamar("CargarNotaPeriodo", new { schema = s.Esquema, idConsorcio = 1, periodo = "2024-06" })["Titulo"]);
        }

        [Fact]
        public void NoIdentificadosDelPeriodoYCajaSinCuentas()
        {
            s.Llamar("GuardarMovimientosVarios", new { schema = s.Esquema, tipo = 0, idUsuario = 1, idCaja = 1,
                detalles = new[] { new { Linea = 0, Descripcion = "Depósito sin identificar", Importe = 90m, IdConsorcio = -2, IdSubrubro = 12, IdUnidad = "" } },
                lineasPago = new[] { new { CodigoValor = "EF", CodigoBanco = "000", MontoValor = 90m, VencimientoValor = DateTime.Today } } });
            // The deposit was entered with IdConsorcio -2 and is still expected when asking for
            // consortium 1 and the current month.
            var fila = s.Llamar("MovimientosNoIdentificadosPeriodoConsorcio", new { schema = s.Esquema, idConsorcio = 1, idPeriodo = DateTime.Today.ToString("yyyy-MM") }).Single();
            Assert.Equal("Depósito sin identificar 90", fila["descripcion"] + " " + fila["importe"]);

            // A box with no bank account behind it lists nothing
            var filtro = new { schema = s.Esquema, idPeriodo = "", idPeriodoHasta = "", fechaDesde = DateTime.Today.ToString("yyyy-MM-dd"), fechaHasta = DateTime.Today.ToString("yyyy-MM-dd"),
                cdValor = "EF", tipoMov = 0, paramSort = "", origenMov = "", idUsuario = -1, idCuenta = -2, idCaja = 77 };
            // Box 77 and account -2 match nothing seeded, so the list is empty even though cash
            // movements exist today.
            Assert.Empty(s.Llamar("ListadoMovimientosPorCuentaSinAnulados", filtro));
        }
    }
}
