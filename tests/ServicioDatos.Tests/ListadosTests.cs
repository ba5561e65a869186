/*
 * Seeds consortia, value types, a bank, periods and bank accounts, then checks the combos and
 * listings built from them. It also checks the generic call that runs a table-returning database
 * function by name, with a dictionary of parameters.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class ListadosTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public ListadosTests(Servicio s) { this.s = s; }

        [Fact]
        public void CombosYListadosGenerales()
        {
            s.Sql(@"INSERT INTO consorcios (""CD_CONSORCIO"", ""DS_CONSORCIO_NOMBRE"", activo) VALUES (0, 'Administracion', true), (1, 'Torre', true), (2, 'Plaza', false);
                    INSERT INTO valores (""CD_VALOR"", ""DS_VALOR"") VALUES ('CH', 'Cheque'), ('EF', 'Efectivo');
                    INSERT INTO bancos (""CD_BANCO"", ""DS_BANCO_NOMBRE"") VALUES ('007', 'Galicia');
                    INSERT INTO periodos (""idConsorcio"", periodo, ""enCurso"") VALUES (1, '2024-03', true), (2, '2024-05', true);
                    INSERT INTO bancos_cuentas (""CD_BANCO_CUENTA"", ""DS_BANCO_CUENTA_NOMBRE"", ""LG_ANULADO"") VALUES (1, 'Beta', null), (2, 'Alfa', false), (3, 'Cerrada', true)");
            Assert.Equal(new[] { "-1 [Todos]", "1 1 - Torre" }, s.Llamar("ConsorciosCombos", new { schema = s.Esquema, mostrarTodos = true, mostrarAdministracion = false }).Select(c => c["ID"] + " " + c["Nombre"]));
            // Asking for the administration and for inactive consortia brings all three ids, in id
            // order.
            Assert.Equal(new[] { 0, 1, 2 }, s.Llamar("ComboConsorcios", new { schema = s.Esquema, mostrarTodos = false, mostrarAdministracion = true, mostrarInactivos = true, noBloq = false }).Select(c => (int)c["ID"]));
            Assert.Equal(new[] { "Galicia" }, s.Llamar("ObtenerBancos", new { schema = s.Esquema }).Select(b => (string)b["DS_BANCO_NOMBRE"]));
            // Cheque's label gains the prefix "Cuenta bancaria - ", and an extra "EC Valores"
            // entry appears that is not in the seeded table.
            Assert.Equal(new[] { "CH Cuenta bancaria - Cheque", "EF Efectivo", "EC Valores" }, s.Llamar("ObtenerTiposValor", new { schema = s.Esquema }).Select(v => v["CD_VALOR"] + " " + v["DS_VALOR"]));
            // The cancelled account 3 is left out. Null and false LG_ANULADO both count as open,
            // and the result is ordered by name: Alfa, then Beta.
            Assert.Equal(new[] { "Alfa", "Beta" }, s.Llamar("ObtenerBancosCuentas", new { schema = s.Esquema }).Select(c => (string)c["DS_BANCO_CUENTA_NOMBRE"]));

            var pagina = s.Llamar("EjecutarFuncionConResultadoTabla", new { schema = s.Esquema, funcion = "estado_financiero", parametros = new Dictionary<string, object> { { "start", 1 }, { "limit", 1 } } });
            // start 1 and limit 1 give one data row for Torre, plus a trailing row that carries
            // only __total__, 3. That row is told apart by its missing NombreConsorcio.
            Assert.Equal(new[] { "1 Torre", " 3" }, pagina.Select(f => f["NombreConsorcio"] == null ? " " + f["__total__"] : f["IdConsorcio"] + " " + f["NombreConsorcio"]));

            // An integer in the parameters reaches the function as integer, as WCF's reader gave it
            var periodo = s.Llamar("EjecutarFuncionConResultadoTabla", new { schema = s.Esquema, funcion = "PeriodoEnCursoConsorcio", parametros = new Dictionary<string, object> { { "idConsorcio", 2 } } });
            // The single result column is named after the function in lower case.
            Assert.Equal("2024-05", (string)periodo.Single()["periodoencursoconsorcio"]);
        }
    }
}
