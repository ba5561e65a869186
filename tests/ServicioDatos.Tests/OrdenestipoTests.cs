/*
 * Creates an order type for administration 2 and files a one-line incident under it. It then finds
 * the incident through broad listing filters and loads its line. The type id returned by the first
 * save feeds the incident's IdTipo, so the two saves must run in this order.
 */
using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class OrdenestipoTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public OrdenestipoTests(Servicio s) { this.s = s; }

        [Fact]
        public void GuardarTipoEIncidenteYListarlo()
        {
            var tipo = (int)s.Llamar("GuardarTipo", new { schema = s.Esquema, tipo = new { id = -1, nombre = "Plomería", id_administracion = 2 } });
            Assert.Equal("Plomería", (string)s.Llamar("ListadoTipos", new { schema = s.Esquema, idAdministracion = 2 }).Single()["nombre"]);

            var vence = DateTime.Today.AddDays(3);
            Assert.Equal("Incidente guardado.", (string)s.Llamar("GuardarIncidente", new { schema = s.Esquema, idAdministracion = 2, incidente = new[] {
                new { Id = -1, Linea = 1, EncabezadoDescripcion = "Pérdida en el 3° B", IdResponsable = 5, IdAsigno = 5, IdConsorcio = 8, IdUnidad = "03-B",
                      IdProveedor = -1, IdTipo = tipo, IdEstado = 1, Alta = DateTime.Now, Vencimiento = vence, Descripcion = "Llamar al plomero", Importe = 0m } } }));

            // DateTime.MinValue and DateTime.MaxValue open the date range to every date, so the
            // dates never exclude the new incident.
            var lista = s.Llamar("ListadoIncidentes", new { schema = s.Esquema, idConsorcio = 8, idResponsable = -1, idAsigno = -1, estado = -2, tipo = -1,
                idProveedor = -1, fechaDesde = DateTime.MinValue, fechaHasta = DateTime.MaxValue, urgencia = false, idUnidad = "00-000", idAdministracion = 2 });
            var inc = lista.Single();
            Assert.Equal("Pérdida en el 3° B", (string)inc["EncabezadoDescripcion"]);
            // The header text and the line text differ, which shows that CargarIncidente returns
            // the line's Descripcion rather than the header's.
            Assert.Equal("Llamar al plomero", (string)s.Llamar("CargarIncidente", new { schema = s.Esquema, id = (int)inc["Id"], linea = -1 }).Single()["Descripcion"]);
        }
    }
}
