/*
 * Covers categories: creating and renaming one, listing categories per administration, and
 * deleting them. A category with id_administracion -1 shows for every administration.
 * EliminarCategoria has three results: null when blocked, true when deleted and false when there
 * is nothing to delete.
 */
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class CategoriaTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public CategoriaTests(Servicio s) { this.s = s; }

        [Fact]
        public void GuardarCategoriaYEliminarlaSinRelacionActiva()
        {
            // Category 100 has administration -1 and so appears for both 1 and 2, while 101
            // belongs to 2 only.
            s.Sql("INSERT INTO categoria (id, id_administracion, nombre) VALUES (100, -1, 'Ayudante'), (101, 2, 'Otra')");
            // An id of -1 creates the category and returns its new id, and saving again with that
            // id updates it.
            var id = (int)s.Llamar("GuardarCategoria", new { schema = s.Esquema, cat = new { id = -1, id_administracion = 1, nombre = "Encargado" } });
            Assert.Equal(id, (int)s.Llamar("GuardarCategoria", new { schema = s.Esquema, cat = new { id, id_administracion = 1, nombre = "Encargado permanente" } }));
            Assert.Equal("Encargado permanente", (string)s.Llamar("CargarCategoria", new { schema = s.Esquema, idCategoria = id })["nombre"]);
            // Administration 1 sees its own category and Ayudante, but not Otra of administration
            // 2.
            Assert.Equal(new[] { "Ayudante", "Encargado permanente" }, s.Llamar("ListadoCategorias", new { schema = s.Esquema, idAdministracion = 1 }).Select(c => (string)c["nombre"]).OrderBy(n => n));
            Assert.Equal(new[] { 100, 101 }, s.Llamar("CategoriasCombos", new { schema = s.Esquema, idAdministracion = 2 }).Select(c => (int)c["ID"]).OrderBy(i => i));

            s.Sql("INSERT INTO relaciones (id_categoria, activa) VALUES (@p1, true), (100, false)", id);
            // An active relation blocks the delete and gives null. Category 100 has only an
            // inactive relation, so it is deleted and gives true, and a second delete finds
            // nothing and gives false.
            Assert.Null((bool?)s.Llamar("EliminarCategoria", new { schema = s.Esquema, idCategoria = id }));
            Assert.True((bool?)s.Llamar("EliminarCategoria", new { schema = s.Esquema, idCategoria = 100 }));
            Assert.False((bool?)s.Llamar("EliminarCategoria", new { schema = s.Esquema, idCategoria = 100 }));
        }
    }
}
