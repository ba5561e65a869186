/*
 * Lists the salary concepts of one administration together with the variables. It evaluates SQL
 * for a variable only when the SQL matches a stored definition.
 */
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class VariablesTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public VariablesTests(Servicio s) { this.s = s; }

        [Fact]
        public void VariablesYConceptosYValorCalculadoDeUnaVariable()
        {
            // The definition counts the relation's rows in horarios and multiplies by 1.5. The
            // call binds @idRelacion.
            var def = "SELECT count(*) * 1.5 FROM horarios WHERE id_relacion = @idRelacion";
            s.Sql("INSERT INTO variables (id, nombre, descripcion, definicion) VALUES (1, 'horarios', 'Horarios de la relación', @p1);" +
                  "INSERT INTO conceptos_salariales (nombre, id_administracion) VALUES ('Básico', 7), ('Otro', 8);" +
                  "INSERT INTO horarios (id_relacion) VALUES (5), (5), (5), (6)", def);
            // Only the concept for administration 7 is listed, and the variable follows it with
            // EsConcepto false.
            var lista = s.Llamar("ObtenerConceptosVariables", new { schema = s.Esquema, idAdministracion = 7 });
            Assert.Equal(new[] { "Básico", "horarios" }, lista.Select(v => (string)v["Nombre"]));
            Assert.Equal(new[] { true, false }, lista.Select(v => (bool)v["EsConcepto"]));

            // Relation 5 has three rows in horarios: 3 * 1.5 = 4.5.
            Assert.Equal(4.5, (double)s.Llamar("CalcularValorVariable", new { schema = s.Esquema, idRelacion = 5, idLiquidacion = 0, idConcepto = 0, def }));

            // SQL that is no variable's definition is not run
            var otra = "SELECT count(*) FROM horarios";
            Assert.Throws<ErrorDelServicio>(() => s.Llamar("CalcularValorVariable", new { schema = s.Esquema, idRelacion = 5, idLiquidacion = 0, idConcepto = 0, def = otra }));
            // The DateTime variant refuses unregistered SQL in the same way, with an error status.
            Assert.Throws<ErrorDelServicio>(() => s.Llamar("CalcularValorVariableDateTime", new { schema = s.Esquema, idRelacion = 5, idLiquidacion = 0, idConcepto = 0, def = "SELECT now()" }));
        }
    }
}
