/*
 * Saves an employee relation with a new category and two schedule rows, reads it by its keys and
 * by id, builds its combo entry and edits it. It then checks that a missing relation loads as null
 * and that a relation whose category is absent still loads. GuardarRelacion answers with a message
 * string instead of an id, so the id is read back through CargarRelacion.
 */
using Newtonsoft.Json.Linq;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class RelacionesTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public RelacionesTests(Servicio s) { this.s = s; }

        [Fact]
        public void GuardarRelacionConHorarioYNoRepetirla()
        {
            var categoria = (int)s.Llamar("GuardarCategoria", new { schema = s.Esquema, cat = new { id = -1, id_administracion = 7, nombre = "Encargado" } });
            var nueva = new { id = -1, id_administracion = 7, id_consorcio = 1, id_empleado = 3, id_categoria = categoria, activa = true, cuenta = "100", nombre = "Juan", horarios = new[] { new { id = -1 }, new { id = -1 } } };
            Assert.Equal("Relación guardada con éxito", (string)s.Llamar("GuardarRelacion", new { schema = s.Esquema, relacionOriginal = new { id = -1 }, relacionNueva = nueva }));
            // The second save of the same employee and consortium is refused with a message, not
            // an exception.
            Assert.Equal("Ya existe una relación entre el empleado y el consorcio seleccionados.",
                (string)s.Llamar("GuardarRelacion", new { schema = s.Esquema, relacionOriginal = new { id = -1 }, relacionNueva = nueva }));

            // idProveedor carries the employee id 3 here.
            var r = s.Llamar("CargarRelacion", new { schema = s.Esquema, idAdministracion = 7, idConsorcio = 1, idProveedor = 3 });
            var id = (int)r["id"];
            // Both schedule rows saved with id -1 point to the new relation's id.
            Assert.Equal(new[] { id, id }, r["horarios"].Select(h => (int)h["id_relacion"]));
            var porId = s.Llamar("CargarRelacionPorId", new { schema = s.Esquema, id });
            Assert.Equal(r["horarios"].Select(h => (int)h["id"]).OrderBy(i => i), porId["horarios"].Select(h => (int)h["id"]).OrderBy(i => i));
            // The combo ID joins administration, consortium, employee, relation id and account
            // with dashes. A null idProveedor returns the one relation of administration 7 and
            // consortium 1.
            Assert.Equal("7-1-3-" + id + "-100", (string)s.Llamar("RelacionesCombo", new { schema = s.Esquema, idAdministracion = 7, idConsorcio = 1, idProveedor = (int?)null }).Single()["ID"]);

            // Editing saves the edited values
            var editada = new { id, id_administracion = 7, id_consorcio = 1, id_empleado = 3, id_categoria = categoria, activa = true, cuenta = "200", nombre = "Juan Pablo" };
            // The edited relation carries no horarios and is still saved.
            Assert.Equal("Relación guardada con éxito", (string)s.Llamar("GuardarRelacion", new { schema = s.Esquema, relacionOriginal = new { id, nombre = "Juan" }, relacionNueva = editada }));
            var e = s.Llamar("CargarRelacionPorId", new { schema = s.Esquema, id });
            Assert.Equal("Juan Pablo 200", e["nombre"] + " " + e["cuenta"]);
        }

        [Fact]
        public void RelacionQueNoExisteOSinCategoria()
        {
            Assert.Equal(JTokenType.Null, s.Llamar("CargarRelacion", new { schema = s.Esquema, idAdministracion = 9, idConsorcio = 9, idProveedor = 9 }).Type);
            // Category 555 is never created in this test, yet the relation loads by id.
            s.Sql("INSERT INTO relaciones (id, id_administracion, id_consorcio, id_empleado, id_categoria, nombre) VALUES (90, 9, 9, 8, 555, 'Sin categoría')");
            Assert.Equal("Sin categoría", (string)s.Llamar("CargarRelacionPorId", new { schema = s.Esquema, id = 90 })["nombre"]);
        }
    }
}
