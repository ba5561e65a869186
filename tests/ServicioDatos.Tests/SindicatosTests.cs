/*
 * Saves a union and then updates it, and checks that the listing shows the update. It then checks
 * that a union referenced by an agreement is not deleted.
 */
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class SindicatosTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public SindicatosTests(Servicio s) { this.s = s; }

        [Fact]
        public void GuardarSindicatoYNoEliminarloSiTieneConvenio()
        {
            DatosT3.Administracion(s);
            // An idSindicato of -1 inserts a row. The id returned is then passed to update that
            // same row.
            var id = (int)s.Llamar("GuardarSindicato", new { schema = s.Esquema, idSindicato = -1, sigla = "SUTERH", nombre = "Suterh", activo = true, id_administracion = 7 });
            s.Llamar("GuardarSindicato", new { schema = s.Esquema, idSindicato = id, sigla = "SUTERH", nombre = "Sindicato Suterh", activo = true, id_administracion = 7 });
            Assert.Equal("Sindicato Suterh", (string)s.Llamar("ListadoSindicatos", new { schema = s.Esquema, mostrarNinguno = false }).Single()["nombre"]);

            s.Sql("INSERT INTO convenios (numero, id_sindicato, activo) VALUES ('589/10', @p1, true)", id);
            // The delete replies with null here, and the union still appears in SindicatosCombos
            // below.
            Assert.Null((bool?)s.Llamar("EliminarSindicato", new { schema = s.Esquema, idSindicato = id }));
            Assert.Equal(id, (int)s.Llamar("SindicatosCombos", new { schema = s.Esquema }).Single()["ID"]);
        }
    }
}
