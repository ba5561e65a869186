/*
 * Follows one claim, inserted with Estado 1, through two replies, the read mark and closing,
 * checking the pending count and the listing before and after. The claim is keyed by a fresh Guid.
 * The count of new pending claims goes from 1 to 0 only while the schema holds no other pending
 * claim.
 */
using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class ReclamosTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public ReclamosTests(Servicio s) { this.s = s; }

        [Fact]
        public void ResponderLeerYCerrarReclamo()
        {
            var id = Guid.NewGuid();
            s.Sql("INSERT INTO \"Reclamo\" (\"Id\", \"IdConsorcio\", \"IdUnidad\", \"IdUsuario\", \"Estado\") VALUES (@p1, 3, '01-001', 7, 1)", id);
            Assert.Equal(1, (int)s.Llamar("ReclamosNuevosPendientes", new { schema = s.Esquema }));

            s.Llamar("AgregarRespuesta", new { schema = s.Esquema, id, respuesta = new { IdUsuario = 7, Fecha = DateTime.Now, Texto = "Sigue la pérdida" } });
            s.Llamar("AgregarRespuesta", new { schema = s.Esquema, id, respuesta = new { IdUsuario = 2, Fecha = DateTime.Now, Texto = "Va el plomero" } });
            var leido = s.Llamar("MarcarRespuestasLeidas", new { schema = s.Esquema, id });
            // The reply by user 7, the claim's own user, comes back read, and the reply by user 2
            // does not.
            Assert.Equal(new[] { true, false }, leido["ExtraData"]["Respuestas"].Select(r => (bool)r["Leida"]));

            s.Llamar("CambiarEstadoReclamo", new { schema = s.Esquema, id, estado = "Cerrado" });
            // Closing by the name "Cerrado" stores Estado 2, which the default listing hides and
            // mostrarResueltos shows.
            Assert.Equal(2, (int)s.Llamar("CargarReclamo", new { schema = s.Esquema, id })["Estado"]);
            Assert.Empty(s.Llamar("ListadoReclamos", new { schema = s.Esquema, idConsorcio = 3, idUnidad = "01-001", mostrarResueltos = false, desde = DateTime.MinValue }));
            Assert.Single(s.Llamar("ListadoReclamos", new { schema = s.Esquema, idConsorcio = 3, idUnidad = "01-001", mostrarResueltos = true, desde = DateTime.MinValue }));
            Assert.Equal(0, (int)s.Llamar("ReclamosNuevosPendientes", new { schema = s.Esquema }));
        }
    }
}
