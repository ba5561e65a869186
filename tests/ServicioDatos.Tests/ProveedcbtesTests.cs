/*
 * Covers supplier vouchers from saving to paying. The Comprobante helper saves a one-line voucher
 * for supplier 1 and consortium 1 and returns its id. The tests then read its balance, pay it,
 * check whether it can be paid and edit its group split. The constructor runs the shared DatosT4
 * setup before each test, and the tests use supplier 1, consortium 1 and boxes 1 and 2 without
 * inserting them. PagarComprobante answers with Item1 positive on success and negative when it
 * refuses the payment.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class ProveedcbtesTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public ProveedcbtesTests(Servicio s) { this.s = s; DatosT4.CajaConsorcioYProveedor(s); }

        /// <summary>
        /// Each call adds a new voucher, so each test finds its own by the returned id rather than
        /// by supplier.
        /// </summary>
        int Comprobante(decimal importe) => (int)s.Llamar("GuardarComprobante", new { schema = s.Esquema, idProveedor = 1, emision = DateTime.Today, vence = DateTime.Today.AddDays(10), idUsuario = 1,
            lineas = new[] { new { Numero = "A-0001", IdConsorcio = 1, IdUnidad = "00-000", IdSubrubro = 12, Detalle = "Limpieza mayo", Periodo = "2024-05", Importe = importe,
                                   Emision = DateTime.Today, Vencimiento = DateTime.Today.AddDays(10) } } })["ID_CBTE"];

        [Fact]
        public void GuardarComprobanteYVerSuSaldo()
        {
            var id = Comprobante(300m);
            Assert.Equal(300m, (decimal)s.Llamar("ObtenerComprobanteProveedorPorPK", new { schema = s.Esquema, idComprobante = id })["VL_SALDO"]);
            var det = s.Llamar("ObtenerDetallesComprobantesProveedor", new { schema = s.Esquema, idProveedor = 1 }).Single(d => (int)d["ID_CBTE"] == id);
            Assert.Equal(300m, (decimal)det["VL_SALDO"]);
            Assert.Equal(1, (int)det["tipoPago"]);

            // The supplier's form: the supplier and each option list the tenant holds
            s.Sql(@"INSERT INTO sitiva (""CD_SITIVA"", ""DS_SITIVA"", ""NO_ORDEN"") VALUES ('RI', 'Responsable inscripto', 1);
                    INSERT INTO tablas_opciones (""OID_TABLA"", ""ID"", ""Nombre"") VALUES ('TALONARIO_AFIP', 2, 'Factura B'), ('TALONARIO_AFIP', 1, 'Factura A'), ('ADUANA', 1, 'Ezeiza');
                    INSERT INTO cuentas (""CD_LIQUIDA_SUBRUBRO"", ""idConsorcio"", ""DS_LIQUIDA_SUBRUBRO"", ""CD_TIPO_CUENTA"", ""LG_ANULADO"") VALUES (12, -1, 'Limpieza', 4, false), (13, -1, 'Cobranzas', 2, false), (14, 1, 'Gas', 1, true)");
            var abm = s.Llamar("CargarProveedorYCombosAbm", new { schema = s.Esquema, idProveedor = 1 });
            Assert.Equal("Limpieza Total", (string)abm["proveedor"].Single()["DS_PROVEED_NOMBRE"]);
            // The talonarios were inserted as 2 then 1 and come back ordered by ID. Only
            // TALONARIO_AFIP rows reach this list, and only ADUANA rows reach aduana.
            Assert.Equal(new[] { "1 Factura A", "2 Factura B" }, abm["tiposDeTalonarios"].Select(o => o["ID"] + " " + o["Nombre"]));
            Assert.Equal(new[] { "Ezeiza" }, abm["aduana"].Select(o => (string)o["Nombre"]));
            Assert.Equal(new[] { "RI" }, abm["condicionesIva"].Select(o => (string)o["ID"]));
            // No payment methods were inserted, so this list is empty rather than missing.
            Assert.Empty(abm["metodosPago"]);

            // The voucher form offers the building's accounts of types 4 and 1 only, each active unless cancelled
            var form = s.Llamar("CargarUnidadesCuentas", new { schema = s.Esquema, idConsorcio = 1, idProveedor = 1, idUnidad = "", idCuenta = -1 });
            // Account 13 is type 2 and is left out. Account 12 is stored under consortium -1 and
            // is still offered for consortium 1, and the cancelled account 14 shows Activo false.
            // The expected order follows the names, not the ids.
            Assert.Equal(new[] { "14 Gas False", "12 Limpieza True" }, form["Cuentas"].Select(c => c["ID"] + " " + c["Nombre"] + " " + c["Activo"]));
        }

        [Fact]
        public void PagarComprobanteSaldaUnaVezYRechazaPagoMenorYRepetido()
        {
            var id = Comprobante(250m);
            // The detail rows are sent back as the service returned them, filtered to this
            // voucher, as the dets of the payment.
            var dets = new JArray(s.Llamar("ObtenerDetallesComprobantesProveedor", new { schema = s.Esquema, idProveedor = 1 }).Where(d => (int)d["ID_CBTE"] == id));
            var cbtes = new[] { new { Id = id, Linea = 0, Saldo = 250m } };
            Assert.True((bool)s.Llamar("PuedePagarse", new { schema = s.Esquema, cbtes }));

            // Pago builds the payment arguments against a 250 total, with one cash line carrying
            // the given amount.
            object Pago(decimal valores) => new { schema = s.Esquema, dets, totalValores = valores, chbACuenta = false, idCaja = 1, idUsuario = 1, _totalAPagar = 250m, idProveedor = 1, idOrden = -1,
                lineasPago = new[] { new { CodigoValor = "EF", MontoValor = valores, VencimientoValor = DateTime.Today } } };

            // Values below the total to pay are refused before anything is written
            Assert.Equal(-2, (int)s.Llamar("PagarComprobante", Pago(200m))["Item1"]);
            Assert.Equal(250m, (decimal)s.Llamar("ObtenerDetalleComprobanteProveedorPorPK", new { schema = s.Esquema, idComprobante = id, linea = 0 })["VL_SALDO"]);

            var pago = s.Llamar("PagarComprobante", Pago(250m));
            // Both items of the result are positive on success.
            Assert.True((int)pago["Item1"] > 0 && (int)pago["Item2"] > 0);
            Assert.Equal(0m, (decimal)s.Llamar("ObtenerDetalleComprobanteProveedorPorPK", new { schema = s.Esquema, idComprobante = id, linea = 0 })["VL_SALDO"]);
            // The EF balance of box 1 drops by the 250 paid.
            Assert.Equal(-250m, (decimal)s.Llamar("SaldoValor", new { schema = s.Esquema, valor = "EF", fecha = DateTime.Today, idCaja = 1 }));
            Assert.Equal(250m, (decimal)s.Llamar("DetallesPagoProveedor", new { schema = s.Esquema, idMovimiento = (int)pago["Item1"] }).Sum(d => (decimal)d["Pago"]));

            // Paying the same balance again: the check says no and the payment is refused, leaving the box as it was
            Assert.False((bool)s.Llamar("PuedePagarse", new { schema = s.Esquema, cbtes }));
            // -1 marks the repeated payment, as opposed to the -2 returned for short values.
            Assert.Equal(-1, (int)s.Llamar("PagarComprobante", Pago(250m))["Item1"]);
            Assert.Equal(-250m, (decimal)s.Llamar("SaldoValor", new { schema = s.Esquema, valor = "EF", fecha = DateTime.Today, idCaja = 1 }));
        }

        [Fact]
        public void PuedePagarseMiraCadaComprobanteYCadaOrden()
        {
            var anulado = Comprobante(100m);
            var vigente = Comprobante(200m);
            s.Sql(@"UPDATE proveed_cbtes_detalle SET anulado = true WHERE ""ID_CBTE"" = @p1;
                    INSERT INTO proveed_opago (id, ""idProveedor"", anulado, ""aCuenta"") VALUES (801, 1, true, -50), (802, 1, false, -30)", anulado);
            var cbtes = new[] { new { Id = anulado, Linea = 0, Saldo = 100m }, new { Id = vigente, Linea = 0, Saldo = 200m } };
            // One cancelled voucher is enough to refuse the whole set, even though the other is
            // still valid.
            Assert.False((bool)s.Llamar("PuedePagarse", new { schema = s.Esquema, cbtes }));
            var pagos = new[] { new { Id = 801, Linea = 0, Saldo = -50m }, new { Id = 802, Linea = 0, Saldo = -30m } };
            // cbtes may be null when only orders are checked. Order 801 is cancelled, so the set
            // is refused.
            Assert.False((bool)s.Llamar("PuedePagarse", new { schema = s.Esquema, cbtes = (object)null, pagos }));
        }

        [Fact]
        public void PagoACuentaEnLaCajaElegida()
        {
            // User 7 has made no supplier payment yet, so the last payment id is 0.
            Assert.Equal(0, (int)s.Llamar("ObtenerIdMovimientoUltimoPagoProveedor", new { schema = s.Esquema, idProveedor = 1, idUsuario = 7 }));
            // An on-account payment has no voucher lines and nothing to pay, and it uses box 2
            // instead of the box 1 used elsewhere.
            var pago = s.Llamar("PagarComprobante", new { schema = s.Esquema, dets = new object[0], totalValores = 100m, chbACuenta = true, idCaja = 2, idUsuario = 7, _totalAPagar = 0m,
                idProveedor = 1, idOrden = -1, lineasPago = new[] { new { CodigoValor = "EF", MontoValor = 100m, VencimientoValor = DateTime.Today } } });
            Assert.Equal(2, (int)s.Valor(@"SELECT ""idCaja"" FROM proveed_opago WHERE ""idUsuario"" = 7"));
            // The user's last payment is the movement that the call returned.
            Assert.Equal((int)pago["Item1"], (int)s.Llamar("ObtenerIdMovimientoUltimoPagoProveedor", new { schema = s.Esquema, idProveedor = 1, idUsuario = 7 }));
        }

        [Fact]
        public void NotaDeCreditoSinPeriodoNoQuedaAMedias()
        {
            Assert.True((bool)s.Llamar("GuardarNotaCreditoProveedor", new { schema = s.Esquema, idProveedor = 1, idConsorcio = 1, idCuenta = 12, detalle = "Devolución", importe = 40m, idUsuario = 1 }));
            // A credit note of 40 is stored as a voucher whose total and line are both -40.
            Assert.Equal(-40m, (decimal)s.Valor(@"SELECT d.""VL_IMPORTE"" FROM proveed_cbtes c JOIN proveed_cbtes_detalle d ON d.""ID_CBTE"" = c.""ID_CBTE"" WHERE c.""VL_TOTAL"" = -40"));
            // Building 2 has no period in course: neither the voucher nor its line is kept
            Assert.False((bool)s.Llamar("GuardarNotaCreditoProveedor", new { schema = s.Esquema, idProveedor = 1, idConsorcio = 2, idCuenta = 12, detalle = "Devolución", importe = 50m, idUsuario = 1 }));
            // count(*) comes back as a long, hence the cast.
            Assert.Equal(0L, (long)s.Valor(@"SELECT count(*) FROM proveed_cbtes WHERE ""VL_TOTAL"" = -50"));
        }

        [Fact]
        public void EditarImputacionSinGrupoPrincipal()
        {
            var id = Comprobante(100m);
            // The edit rewrites the voucher line with its own values and supplies one row for
            // group 5, keyed by the voucher id as idMovimiento.
            var cbtes = new[] { new { ID_CBTE = id, NO_LINEA = 0, CD_LIQUIDA_SUBRUBRO = 12, ID_UNIDAD = "00-000", VL_IMPORTE = 100m, DS_PERIODO = "2024-05", NO_CBTE_DETALLE = "A-0001" } };
            var grupos = new[] { new { idMovimiento = id, nroLinea = 0, idGrupo = 5, importe = 100m, idConsorcio = 1, tipo = 3, idPeriodo = "2024-05" } };
            Assert.True((bool)s.Llamar("GuardarEdicionComprobantesProveedores", new { schema = s.Esquema, cbtes, grupos }));
            // The saved row keeps the 100 sent for group 5.
            Assert.Equal(100m, (decimal)s.Valor(@"SELECT importe FROM movimientos_por_grupo WHERE ""idMovimiento"" = @p1 AND ""idGrupo"" = 5", id));
        }
    }
}
