using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class LiquidacionTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public LiquidacionTests(Servicio s) { this.s = s; }

        [Fact]
        public void ListadoLiquidacionesDevuelveLosDatosDeLaLiquidacion()
        {
            s.Sql("INSERT INTO relaciones (id, id_administracion, id_consorcio, activa) VALUES (301, 7, 4, true)");
            Assert.True((bool)s.Llamar("GuardarLiquidacion", new { schema = s.Esquema, idUsuario = 1, detalles = new object[0],
                liquidacion = new { Id = -1, IdAdministracion = 7, IdRelacion = 301, IdProveedor = 5, Periodo = "2024-03", Nombre = "", Data = "{\"IdEscala\":3}" } }));
            var listado = s.Llamar("ListadoLiquidaciones", new { schema = s.Esquema, idConsorcio = 4, idProveedor = -1, periodo = "", periodoHasta = "", soloCbtesGenerados = false, idAdministracion = 7 });
            var liquidacion = Assert.Single(listado);
            Assert.Equal("2024-03 3", liquidacion["Nombre"] + " " + liquidacion.SelectToken("ExtraData.IdEscala"));
        }

        [Fact]
        public void GuardarFormulaYCargarla()
        {
            var id = (int)s.Llamar("GuardarFormula", new { schema = s.Esquema, id = -1, formula = "{monto_base}", monto = 10m });
            Assert.Equal(id, (int)s.Llamar("GuardarFormula", new { schema = s.Esquema, id, formula = "{monto_base}*1.5", monto = 15.25m }));
            Assert.Contains(s.Llamar("ListadoFormulas", new { schema = s.Esquema }), f => (int)f["id"] == id && (string)f["formula"] == "{monto_base}*1.5");
            var f = s.Llamar("CargarFormula", new { schema = s.Esquema, id });
            Assert.Equal("{monto_base}*1.5", (string)f["formula"]);
            Assert.Equal(15.25m, (decimal)f["monto"]);
        }

        [Fact]
        public void VerificarFormulaCalculaConElMontoBaseYOtrosConceptosYMarcaLaMalEscrita()
        {
            s.Sql("INSERT INTO formulas (id, formula, monto) VALUES (101, '{monto_base}', 0), (102, '300', 300);" +
                  "INSERT INTO conceptos_salariales (id, nombre, monto_base, id_formula) VALUES (201, 'Basico', 1500, 101), (202, 'Presentismo', 0, 102)");
            Assert.Equal(3300m, (decimal)s.Llamar("VerificarFormula", new { schema = s.Esquema, formula = "{monto_base} * 2 + {concepto_Presentismo}", idConcepto = 201 }));
            var antiguedad = (int)s.Llamar("GuardarConcepto", new { schema = s.Esquema, id = -1, nombre = "Antiguedad", montoBase = 2000m, idFormula = -1, contenidoFormula = "{monto_base}*3", activo = true });
            var detalles = new[] { new { IdConcepto = 201 }, new { IdConcepto = 202 }, new { IdConcepto = antiguedad } };
            Assert.Equal(new[] { 1500m, 300m, 6000m }, s.Llamar("CalcularValoresEnLiquidacion", new { schema = s.Esquema, liquidacion = new { id = 0 }, detalles }).Select(d => (decimal)d["MontoBruto"]));
            Assert.Equal(2000m + 1103.16m, (decimal)s.Llamar("VerificarFormula", new { schema = s.Esquema, formula = "{monto_base}*2+{suma_conceptos_remunerativos}", idConcepto = -1 }));
            Assert.Equal((double)decimal.MinValue, (double)s.Llamar("VerificarFormula", new { schema = s.Esquema, formula = "{monto_base} * / 2", idConcepto = 201 }));
            Assert.Throws<ErrorDelServicio>(() => s.Llamar("VerificarFormula", new { schema = s.Esquema, formula = "{concepto_Nadie}", idConcepto = 201 }));
        }
    }
}
