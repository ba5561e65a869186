/*
 * Saves files attached to relation lines, edits one, and moves the files of one line to another
 * line. It then checks the loads by relation and by line, the items-with-files join, and the
 * filtered listing. Files are keyed by relation type, relation id and line, and the move only
 * touches files of type 1.
 */
using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class ArchivosTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public ArchivosTests(Servicio s) { this.s = s; }

        /// <summary>
        /// An id of -1 creates a file and returns its new id. An existing id updates that file and
        /// returns the same id.
        /// </summary>
        int Guardar(object archivo) => (int)s.Llamar("GuardarArchivo", new { schema = s.Esquema, archivo });

        [Fact]
        public void GuardarArchivosYMoverlosDeIncidente()
        {
            var fecha = new DateTime(2024, 3, 5);
            var foto = Guardar(new { id = -1, tipo_relacion = 1, id_relacion = 5, linea_relacion = 1, nombre = "foto", extension = "jpg", descripcion = "frente", fecha, id_usuario = 3 });
            var plano = Guardar(new { id = -1, tipo_relacion = 1, id_relacion = 5, linea_relacion = 2, nombre = "plano", extension = "pdf", descripcion = "planta", fecha, id_usuario = 3 });
            Assert.Equal(foto, Guardar(new { id = foto, tipo_relacion = 1, id_relacion = 5, linea_relacion = 1, nombre = "foto", extension = "jpg", descripcion = "frente norte", fecha, id_usuario = 3 }));
            Assert.Equal("frente norte", (string)s.Llamar("CargarArchivo", new { schema = s.Esquema, idArchivo = foto })["descripcion"]);

            var deLiquidacion = Guardar(new { id = -1, tipo_relacion = 2, id_relacion = 5, linea_relacion = 1, nombre = "recibo", extension = "pdf", descripcion = "sueldo", fecha, id_usuario = 3 });
            Assert.True((bool)s.Llamar("MoverArchivosConIncidente", new { schema = s.Esquema, idViejo = 5, lineaVieja = 1, idNuevo = 6, lineaNueva = 3 }));
            // A file of another kind of relation with the same id and line stays where it was
            Assert.Equal(new[] { deLiquidacion }, s.Llamar("CargarArchivosLineaRelacion", new { schema = s.Esquema, tipoRelacion = 2, idRelacion = 5, lineaRelacion = 1 }).Select(a => (int)a["id"]));
            Assert.Equal(new[] { plano }, s.Llamar("CargarArchivosRelacion", new { schema = s.Esquema, tipoRelacion = 1, idRelacion = 5 }).Select(a => (int)a["id"]));
            Assert.Equal(new[] { foto }, s.Llamar("CargarArchivosLineaRelacion", new { schema = s.Esquema, tipoRelacion = 1, idRelacion = 6, lineaRelacion = 3 }).Select(a => (int)a["id"]));

            // Item 6/3 now holds foto, while item 5/1 has no type-1 file left, so only one row
            // comes back. Its Nombre joins the file name and extension, the description and the
            // item's name.
            var items = new[] { new { ID = 6, Linea = 3, Nombre = "Goteo" }, new { ID = 5, Linea = 1, Nombre = "" } };
            Assert.Equal(new[] { "foto.jpg - frente norte ç-ç Goteo" },
                s.Llamar("ItemsConArchivos", new { schema = s.Esquema, tipoRelacion = 1, items }).Select(a => (string)a["Nombre"]));
            // User 3, any consortium, the one-day range and the pdf extension leave only plano.
            // foto is a jpg, and recibo is of relation type 2.
            var listado = s.Llamar("ListadoArchivos", new { schema = s.Esquema, tipoRelacion = 1, idUsuario = 3, idConsorcio = -1, fechaDesde = fecha, fechaHasta = fecha.AddDays(1),
                nombre = "", extension = "pdf", descripcion = "" });
            Assert.Equal(new[] { "plano.pdf Incidente" }, listado.Select(a => a["Nombre"] + " " + a["NombreTipoRelacion"]));
        }
    }
}
