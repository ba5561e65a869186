/*
 * Saves suppliers through GuardarProveedor and reads them back by id, by CUIT and through a
 * listing search. An id of -1 inserts, and the call returns the new id, or 0 when the save is
 * refused. The second test shows two refusals: a name equal to an existing one once spaces and
 * case are ignored, and a state change for a supplier that still holds a voucher balance.
 */
using System;
using Xunit;

namespace ServicioDatos.Tests
{
    public class ProveedTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public ProveedTests(Servicio s) { this.s = s; }

        [Fact]
        public void GuardarProveedorYCargarlo()
        {
            var id = (int)s.Llamar("GuardarProveedor", new { schema = s.Esquema, proveedor = new { CD_PROVEEDOR = -1, DS_PROVEED_NOMBRE = "Plomería Sur", DS_PROVEED_CUIT = "30-11111111-5", CD_PROVEED_ESTADO = "V" } });
            Assert.True(id > 0);
            Assert.Equal("Plomería Sur", (string)s.Llamar("CargarProveedor", new { schema = s.Esquema, idProveedor = id })["DS_PROVEED_NOMBRE"]);
            // The CUIT is looked up without its dashes and still finds the supplier saved with
            // them.
            Assert.Equal(id, (int)s.Llamar("CargarProveedorPorCuit", new { schema = s.Esquema, cuit = "30111111115" })["CD_PROVEEDOR"]);
            // Lowercase "sur" matching "Plomería Sur" shows that the search ignores case and
            // matches part of the name.
            Assert.Equal(id, (int)s.Llamar("ListadoProveedores", new { schema = s.Esquema, criterio = 0, valor = "sur", incluirInactivos = false })[0]["CD_PROVEEDOR"]);
        }

        [Fact]
        public void GuardarProveedorRechazaNombreRepetidoYBajaConSaldo()
        {
            var id = (int)s.Llamar("GuardarProveedor", new { schema = s.Esquema, proveedor = new { CD_PROVEEDOR = -1, DS_PROVEED_NOMBRE = "Vidrios Norte", CD_PROVEED_ESTADO = "V" } });
            Assert.Equal(0, (int)s.Llamar("GuardarProveedor", new { schema = s.Esquema, proveedor = new { CD_PROVEEDOR = -1, DS_PROVEED_NOMBRE = " vidrios norte ", CD_PROVEED_ESTADO = "V" } }));

            s.Sql(@"INSERT INTO proveed_cbtes (""ID_CBTE"", ""CD_PROVEEDOR"", ""DT_EMISION"") VALUES (20, @p1, now() - interval '2 days');
                    INSERT INTO proveed_cbtes_detalle (""ID_CBTE"", ""NO_LINEA"", ""CD_PROVEED_DETALLE"", ""VL_IMPORTE"", ""VL_SALDO"") VALUES (20, 0, @p1, 500, 500)", id);
            // The voucher dated two days back, with a 500 balance, counts in the balance before
            // now.
            Assert.Equal(500m, (decimal)s.Llamar("SaldoAnteriorProveedor", new { schema = s.Esquema, idProveedor = id, fechaDesde = DateTime.Now }));
            Assert.Equal(0, (int)s.Llamar("GuardarProveedor", new { schema = s.Esquema, proveedor = new { CD_PROVEEDOR = id, DS_PROVEED_NOMBRE = "Vidrios Norte", CD_PROVEED_ESTADO = "A" } }));
            Assert.Equal("V", (string)s.Llamar("CargarProveedor", new { schema = s.Esquema, idProveedor = id })["CD_PROVEED_ESTADO"]);
        }
    }
}
