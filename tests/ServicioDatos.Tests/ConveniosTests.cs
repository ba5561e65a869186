using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class ConveniosTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public ConveniosTests(Servicio s) { this.s = s; }

        [Fact]
        public void GuardarConvenioYEliminarloSinRelacionActiva()
        {
            s.Sql("INSERT INTO sindicatos (id, nombre, activo) VALUES (50, 'SUTERH', true)");
            var id = (int)s.Llamar("GuardarConvenio", new { schema = s.Esquema, id = 0, numero = "130/75", idSindicato = 50, activo = true, id_administracion = 1 })["id"];
            var otro = (int)s.Llamar("GuardarConvenio", new { schema = s.Esquema, id = 0, numero = "589/10", idSindicato = 50, activo = true, id_administracion = 1 })["id"];
            s.Llamar("GuardarConvenio", new { schema = s.Esquema, id = otro, numero = "589/10 bis", idSindicato = 50, activo = false, id_administracion = 1 });

            var convenio = s.Llamar("CargarConvenio", new { schema = s.Esquema, id = otro });
            Assert.Equal("589/10 bis SUTERH", convenio["numero"] + " " + convenio["sindicatos"]["nombre"]);
            Assert.Equal(new[] { "130/75 SUTERH True", "589/10 bis SUTERH False" },
                s.Llamar("ListadoConvenios", new { schema = s.Esquema, mostrarNinguno = false }).Select(c => c["Nombre"] + " " + c["NombreSindicato"] + " " + c["Activo"]).OrderBy(c => c));
            Assert.Equal(new[] { id }, s.Llamar("ConveniosCombo", new { schema = s.Esquema }).Select(c => (int)c["ID"]));

            s.Sql("INSERT INTO relaciones (id_convenio, activa) VALUES (@p1, true), (@p2, false)", id, otro);
            Assert.Null((bool?)s.Llamar("EliminarConvenio", new { schema = s.Esquema, id }));
            Assert.True((bool?)s.Llamar("EliminarConvenio", new { schema = s.Esquema, id = otro }));
            Assert.Equal(new[] { id }, s.Llamar("CargarConvenios", new { schema = s.Esquema }).Select(c => (int)c["id"]));
        }
    }
}
