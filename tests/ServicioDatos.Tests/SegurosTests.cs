/*
 * Saves two insurance policies for consorcio 4, one that covers today and one that ended a year
 * ago. It checks that the current-only listing and the per-period listing each pick the right
 * policy, with its type name and detail.
 */
using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class SegurosTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public SegurosTests(Servicio s) { this.s = s; }

        [Fact]
        public void GuardarSeguroYCargarloVigenteConSuDetalle()
        {
            var hoy = DateTime.Today;
            // An id of -1 inserts a new policy, and the call returns the new id.
            var id = (int)s.Llamar("GuardarSeguro", new { schema = s.Esquema, seg = new { id = -1, consorcio = 4, tipo = 1, cobertura_desde = hoy.AddMonths(-1), cobertura_hasta = hoy.AddMonths(11), suma_asegurada = 5000m } });
            s.Llamar("GuardarSeguro", new { schema = s.Esquema, seg = new { id = -1, consorcio = 4, tipo = 3, cobertura_desde = hoy.AddYears(-2), cobertura_hasta = hoy.AddYears(-1), suma_asegurada = 900m } });

            var seguro = s.Llamar("CargarSegurosConsorcio", new { schema = s.Esquema, idConsorcio = 4, tipo = -1, vigente = true }).Single();
            Assert.Equal(id, (int)seguro["id"]);
            Assert.Equal("Incendio", (string)seguro["ExtraData"]["Tipo"]);
            Assert.Equal(5000m, (decimal)seguro["ExtraData"]["Detalles"][0]["Monto"]);

            // Period p runs from two years ago to one month later, which falls inside the expired
            // policy's coverage only.
            s.Sql("INSERT INTO periodos (\"idConsorcio\", periodo, apertura, cierre) VALUES (4, 'p', @p1, @p2)", hoy.AddYears(-2), hoy.AddYears(-2).AddMonths(1));
            Assert.Equal("Cristales", (string)s.Llamar("CargarSegurosPeriodo", new { schema = s.Esquema, idConsorcio = 4, periodo = "p" }).Single()["ExtraData"]["Tipo"]);
        }
    }
}
