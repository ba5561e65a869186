/*
 * Saves an obra social, edits it through the same save call and reads it back through the combo
 * and load calls. It then checks that deletion is refused while an active relation points at it,
 * and that deletion succeeds once no relation is active.
 */
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class ObrasSocialesTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public ObrasSocialesTests(Servicio s) { this.s = s; }

        [Fact]
        public void GuardarObraSocialYNoEliminarlaSiUnaRelacionActivaLaUsa()
        {
            // An id of -1 makes the call insert and return the new id, which the next call uses to
            // update the same row.
            var id = (int)s.Llamar("GuardarObraSocial", new { schema = s.Esquema, id = -1, sigla = "OSE", nombre = "Obra Edificios", idAdministracion = 7, activa = true, id_afip = 125 });
            s.Llamar("GuardarObraSocial", new { schema = s.Esquema, id, sigla = "OSE", nombre = "Obra de Edificios", idAdministracion = 7, activa = true, id_afip = 126 });
            Assert.Equal("Obra de Edificios", (string)s.Llamar("ObrasSocialesCombo", new { schema = s.Esquema, idAdministracion = 7 }).Single()["Nombre"]);
            Assert.Equal(126, (int)s.Llamar("CargarObraSocial", new { schema = s.Esquema, id })["id_afip"]);

            s.Sql("INSERT INTO relaciones (id_administracion, id_consorcio, id_empleado, id_obra_social, activa) VALUES (7, 1, 1, @p1, true)", id);
            // EliminarObraSocial answers null, not false, while the inserted active relation
            // references the id.
            Assert.Null((bool?)s.Llamar("EliminarObraSocial", new { schema = s.Esquema, id }));
            s.Sql("UPDATE relaciones SET activa = false");
            // The update above has no WHERE clause, so every relation in the schema is deactivated
            // before this second delete.
            Assert.True((bool)s.Llamar("EliminarObraSocial", new { schema = s.Esquema, id }));
            Assert.Empty(s.Llamar("ListadoObrasSociales", new { schema = s.Esquema, idAdministracion = 7 }));
        }
    }
}
