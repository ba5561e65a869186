/*
 * Seeds three collection files and checks three things: updating a file's application state by
 * name, loading the file back by name and by id, and the state, finished and date filters of the
 * two listings.
 */
using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class ArchivosCobranzasTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public ArchivosCobranzasTests(Servicio s) { this.s = s; }

        [Fact]
        public void ActualizarEstadoYListarArchivosDeCobranza()
        {
            s.Sql(@"INSERT INTO archivos_cobranzas (nombre, fecha, archivo, estado_aplicacion, finalizado) VALUES
                    ('a.txt', '2024-03-10 09:00', decode('6869', 'hex'), 0, null), ('b.txt', '2024-03-12', null, 1, false), ('c.txt', '2024-03-10', null, 3, true)");
            // With id 0 the file is matched by name. a.txt exists, so the call returns true and
            // sets fecha_aplicacion. z.txt matches nothing, so the call returns false.
            Assert.True((bool)s.Llamar("ActualizarEstadoArchivoCobranza", new { schema = s.Esquema, id = 0, nombre = "a.txt", estado = 2, condicion = -1, finalizado = false }));
            Assert.False((bool)s.Llamar("ActualizarEstadoArchivoCobranza", new { schema = s.Esquema, id = 0, nombre = "z.txt", estado = 2, condicion = 1, finalizado = true }));

            var a = s.Llamar("CargarArchivoCobranzaPorNombre", new { schema = s.Esquema, nombre = "a.txt" });
            Assert.Equal(2, (int)a["estado_aplicacion"]);
            Assert.NotNull((DateTime?)a["fecha_aplicacion"]);
            Assert.Equal("a.txt", (string)s.Llamar("CargarArchivoCobranza", new { schema = s.Esquema, idArchivo = (int)a["id"] })["nombre"]);

            // With estado -2, a.txt (state 2) and b.txt (state 1) both match. c.txt is dropped
            // because it is finished, while a.txt's null finalizado counts as not finished.
            Assert.Equal(new[] { "a.txt", "b.txt" },
                s.Llamar("ObtenerListadoArchivosCobranza", new { schema = s.Esquema, estado = -2, incluirFinalizados = false }).Select(x => (string)x["nombre"]).OrderBy(n => n));
            // desde is noon and hasta is midnight of the same 10 March, yet a.txt at 09:00 still
            // matches, so the bounds act by day. The archivo field comes back empty even for
            // a.txt, which was seeded with bytes.
            var delDia = s.Llamar("ObtenerArchivosCobranzas", new { schema = s.Esquema, estado = -1, incluirFinalizados = true, desde = new DateTime(2024, 3, 10, 12, 0, 0), hasta = new DateTime(2024, 3, 10) });
            Assert.Equal(new[] { "a.txt ", "c.txt " }, delDia.Select(x => x["nombre"] + " " + x["archivo"]).OrderBy(n => n));
        }
    }
}
