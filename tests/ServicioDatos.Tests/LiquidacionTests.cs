/*
 * Covers salary settlements: saving and listing them, saving with and without detail lines, the
 * periods offered for a relation, expense generation across consortia, and formulas for salary
 * concepts. Each test seeds its own rows through Sql, calls service methods by name through
 * Llamar, and checks the JSON tokens returned. The tests of the class share one Servicio fixture,
 * and each uses its own relation and concept ids.
 */
using Newtonsoft.Json.Linq;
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
            // Relation 301 ties administration 7 to consortium 4, which is how the listing
            // filtered by idConsorcio 4 finds the settlement.
            s.Sql("INSERT INTO relaciones (id, id_administracion, id_consorcio, activa) VALUES (301, 7, 4, true)");
            Assert.True((bool)s.Llamar("GuardarLiquidacion", new { schema = s.Esquema, idUsuario = 1, detalles = new object[0],
                liquidacion = new { Id = -1, IdAdministracion = 7, IdRelacion = 301, IdProveedor = 5, Periodo = "2024-03", Nombre = "", Data = "{\"IdEscala\":3}" } }));
            // The supplier filter is -1 and the period filters are empty strings. The single match
            // shows that they do not narrow the result here.
            var listado = s.Llamar("ListadoLiquidaciones", new { schema = s.Esquema, idConsorcio = 4, idProveedor = -1, periodo = "", periodoHasta = "", soloCbtesGenerados = false, idAdministracion = 7 });
            var liquidacion = Assert.Single(listado);
            // Nombre was saved empty but is expected to come back as the period "2024-03".
            // ExtraData exposes IdEscala 3, read from the Data JSON string.
            Assert.Equal("2024-03 3", liquidacion["Nombre"] + " " + liquidacion.SelectToken("ExtraData.IdEscala"));
            // Its supplier and loading user are not stored: the listing still comes, without their names
            var delPeriodo = Assert.Single(s.Llamar("CargarListadoLiquidaciones", new { schema = s.Esquema, periodo = "2024-03", idRelacion = 301 }));
            // Checking Type, not null, asserts that the key is present with a JSON null. A missing
            // key would make the indexer return null, and .Type would then throw.
            Assert.Equal(JTokenType.Null, delPeriodo["NombreProveedor"].Type);
        }

        [Fact]
        public void GuardarLiquidacionSinDetallesYEditarlaSinFecha()
        {
            // id 0 asks for a new settlement, and an empty liquidacion_detalle array is accepted.
            var id = (int)s.Llamar("GuardarLiquidacionConDetalles", new { schema = s.Esquema, idUsuario = 1,
                liqui = new { id = 0, id_administracion = 7, id_relacion = 302, nombre = "Mayo", periodo = "2024-05", liquidacion_detalle = new object[0] } });
            Assert.True(id > 0);
            // The date is set directly, so the edit below, which sends no date, can be checked to
            // leave it in place.
            s.Sql("UPDATE liquidacion SET fecha = '2024-05-31' WHERE id = @p1", id);
            // This second save omits liquidacion_detalle altogether and must return the same id.
            Assert.Equal(id, (int)s.Llamar("GuardarLiquidacionConDetalles", new { schema = s.Esquema, idUsuario = 1,
                liqui = new { id, id_administracion = 7, id_relacion = 302, nombre = "Mayo bis", periodo = "2024-05" } }));
            Assert.Equal(new System.DateTime(2024, 5, 31), (System.DateTime)s.Valor("SELECT fecha FROM liquidacion WHERE id = @p1", id));

            // Only the lines of active concepts, when asked
            s.Sql(@"INSERT INTO conceptos_salariales (id, nombre, activo) VALUES (211, 'Activo', true), (212, 'Dado de baja', false);
                    INSERT INTO liquidacion_detalle (id_liquidacion, linea, id_concepto) VALUES (@p1, 1, 211), (@p1, 2, 212)", id);
            Assert.Equal(2, s.Llamar("CargarDetalleLiquidacion", new { schema = s.Esquema, idLiquidacion = id, soloConceptosActivos = false }).Count());
            Assert.Equal(new[] { 211 }, s.Llamar("CargarDetalleLiquidacion", new { schema = s.Esquema, idLiquidacion = id, soloConceptosActivos = true }).Select(d => (int)d["IdConcepto"]));

            // The latest period is December of this year: only the month after it is offered
            var diciembre = System.DateTime.Today.Year + "-12";
            s.Sql("INSERT INTO liquidacion (id_relacion, periodo) VALUES (303, @p1)", diciembre);
            // Worked case: with December of year Y stored, the list offers January of Y+1 first
            // and then December of Y. Both dates are built from today's year.
            Assert.Equal(new[] { (System.DateTime.Today.Year + 1) + "-01", diciembre },
                s.Llamar("ObtenerPeriodosLiquidacionDeRelacion", new { schema = s.Esquema, idRelacion = 303 }).Select(p => (string)p["Nombre"]));

            // Without a period in course there is no interest to revert
            Assert.False((bool)s.Llamar("RevertirIntereses", new { schema = s.Esquema, idConsorcio = 99 }));
        }

        [Fact]
        public void GenerarExpensasSigueConLosConsorciosQueTienenPeriodo()
        {
            DatosT2.Consorcio(s);
            DatosT2.Unidad(s, 1);
            s.Sql(@"INSERT INTO conceptosfacturacion (id, idconsorcio, codigo, nombre) VALUES (20, 1, 'EX', 'Expensas');
                    INSERT INTO liquida_grupo_unidades (""CD_CONSORCIO"", ""ID_CONCEPTO"", ""ID_UNIDAD"", ""PC_GRUPO"") VALUES (1, 20, '0001-0001', 100)");
            // Consortium 9 has no concepts or units seeded, and its expense comes first. Only
            // concept 20 of consortium 1 is returned, so the failing entry is skipped and the rest
            // still go through.
            var expensas = new[] {
                new { IdConsorcio = 9, IdGrupo = 1, IdConcepto = 21, IdPeriodo = "2024-05", Monto = 100m, Vencimiento = new System.DateTime(2024, 6, 10) },
                new { IdConsorcio = 1, IdGrupo = 1, IdConcepto = 20, IdPeriodo = "2024-05", Monto = 500m, Vencimiento = new System.DateTime(2024, 6, 10) } };
            Assert.Equal(new[] { 20 }, s.Llamar("GenerarComprobantesExpensas", new { schema = s.Esquema, expensas, idUsuario = 1 }).Select(c => (int)c["ID"]));
        }

        [Fact]
        public void GuardarFormulaYCargarla()
        {
            // id -1 creates a formula and returns its new id. Saving again with that id updates it
            // and returns the same id.
            var id = (int)s.Llamar("GuardarFormula", new { schema = s.Esquema, id = -1, formula = "{monto_base}", monto = 10m });
            Assert.Equal(id, (int)s.Llamar("GuardarFormula", new { schema = s.Esquema, id, formula = "{monto_base}*1.5", monto = 15.25m }));
            // Contains is used because the listing can also hold formulas seeded by the other
            // tests of this class on the shared fixture.
            Assert.Contains(s.Llamar("ListadoFormulas", new { schema = s.Esquema }), f => (int)f["id"] == id && (string)f["formula"] == "{monto_base}*1.5");
            var f = s.Llamar("CargarFormula", new { schema = s.Esquema, id });
            Assert.Equal("{monto_base}*1.5", (string)f["formula"]);
            // The amount keeps its two decimals, 15.25.
            Assert.Equal(15.25m, (decimal)f["monto"]);
        }

        [Fact]
        public void VerificarFormulaCalculaConElMontoBaseYOtrosConceptosYMarcaLaMalEscrita()
        {
            s.Sql("INSERT INTO formulas (id, formula, monto) VALUES (101, '{monto_base}', 0), (102, '300', 300);" +
                  "INSERT INTO conceptos_salariales (id, nombre, monto_base, id_formula) VALUES (201, 'Basico', 1500, 101), (202, 'Presentismo', 0, 102)");
            // Worked value: Basico's monto_base 1500 × 2 = 3000, plus Presentismo, whose formula
            // '300' gives 300, for a total of 3300.
            Assert.Equal(3300m, (decimal)s.Llamar("VerificarFormula", new { schema = s.Esquema, formula = "{monto_base} * 2 + {concepto_Presentismo}", idConcepto = 201 }));
            // Antiguedad is saved with its formula text inline and no stored formula id, and its
            // returned id is then used as a detail line.
            var antiguedad = (int)s.Llamar("GuardarConcepto", new { schema = s.Esquema, id = -1, nombre = "Antiguedad", montoBase = 2000m, idFormula = -1, contenidoFormula = "{monto_base}*3", activo = true });
            var detalles = new[] { new { IdConcepto = 201 }, new { IdConcepto = 202 }, new { IdConcepto = antiguedad } };
            // One amount per detail line, in order: Basico 1500 from {monto_base}, Presentismo
            // 300, and Antiguedad 2000 × 3 = 6000.
            Assert.Equal(new[] { 1500m, 300m, 6000m }, s.Llamar("CalcularValoresEnLiquidacion", new { schema = s.Esquema, liquidacion = new { id = 0 }, detalles }).Select(d => (decimal)d["MontoBruto"]));
            // A concept that does not exist, ahead of the others, is worth 0
            var conUnoQueNoEsta = new[] { new { IdConcepto = 999 }, new { IdConcepto = 201 } };
            Assert.Equal(new[] { 0m, 1500m }, s.Llamar("CalcularValoresEnLiquidacion", new { schema = s.Esquema, liquidacion = new { id = 0 }, detalles = conUnoQueNoEsta }).Select(d => (decimal)d["MontoBruto"]));
            // idConcepto -1 names no concept, and the call still returns a number rather than
            // failing.
            Assert.Equal(2000m + 1103.16m, (decimal)s.Llamar("VerificarFormula", new { schema = s.Esquema, formula = "{monto_base}*2+{suma_conceptos_remunerativos}", idConcepto = -1 }));
            // A malformed formula does not throw. It yields decimal.MinValue, compared as a double
            // because that is how the result is read.
            Assert.Equal((double)decimal.MinValue, (double)s.Llamar("VerificarFormula", new { schema = s.Esquema, formula = "{monto_base} * / 2", idConcepto = 201 }));
            // An unknown concept name, unlike a syntax error, makes the call fail with
            // ErrorDelServicio.
            Assert.Throws<ErrorDelServicio>(() => s.Llamar("VerificarFormula", new { schema = s.Esquema, formula = "{concepto_Nadie}", idConcepto = 201 }));
        }
    }
}
