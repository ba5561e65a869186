/*
 * Covers units: saving one and refusing a second save of the same id, and debit and credit notes
 * on its account statement. It also covers voiding rules and their return codes, receipt notices,
 * a pay-slip header and a failing manual generation. DatosT2.Consorcio seeds the consorcio before
 * each fact, and other DatosT2 helpers add units and list their pending vouchers.
 */
using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class UnidadesTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public UnidadesTests(Servicio s) { this.s = s; DatosT2.Consorcio(s); }

        [Fact]
        public void GuardarUnidadConNotasDeDebitoYCreditoYAnularUna()
        {
            var unidad = new { ID_UNIDAD = "0001-0005", CD_CONSORCIO = 1, NO_UNIDAD = "0005", DS_LIQUIDACION_NOMBRE = "Pérez", CD_UNIDAD_ESTADO = "A" };
            Assert.True((bool)s.Llamar("GuardarUnidad", new { schema = s.Esquema, unidad }));
            // A second save with the same ID_UNIDAD is expected to return false.
            Assert.False((bool)s.Llamar("GuardarUnidad", new { schema = s.Esquema, unidad }));
            Assert.Equal("Pérez", (string)s.Llamar("CargarUnidad", new { schema = s.Esquema, idUnidad = "0001-0005" })["DS_LIQUIDACION_NOMBRE"]);

            // Concepts 30 and 31 are the ones the vouchers below point to through IdSubrubro, with
            // codes ND and NC.
            s.Sql(@"INSERT INTO conceptosfacturacion (id, idconsorcio, codigo, nombre) VALUES (30, -1, 'ND', 'Nota de débito'), (31, -1, 'NC', 'Nota de crédito')");
            var emision = new DateTime(2024, 5, 10);
            var comprobantes = new[] { new { IdConsorcio = 1, IdUnidad = "0001-0005", IdSubrubro = 30, Detalle = "Llave", Importe = 50m, Emision = emision },
                                       new { IdConsorcio = 1, IdUnidad = "0001-0005", IdSubrubro = 31, Detalle = "Bonificación", Importe = 20m, Emision = emision.AddDays(1) } };
            Assert.True((bool)s.Llamar("GuardarComprobantesUnidad", new { schema = s.Esquema, comprobantes, idUsuario = 1 }));
            var estado = s.Llamar("EstadoCuentaUnidad", new { schema = s.Esquema, idUnidad = "0001-0005", fechaDesde = new DateTime(2024, 5, 1), fechaHasta = new DateTime(2024, 5, 31) });
            // Rows come in emission order: the 50 debit note on the 10th, then the 20 credit note
            // on the 11th.
            Assert.Equal(new[] { 50m, 0m }, estado.Select(e => (decimal)e["Debe"]));
            Assert.Equal(new[] { 0m, 20m }, estado.Select(e => (decimal)e["Haber"]));
            // Running balance: 50 debit - 20 credit = 30.
            Assert.Equal(30m, (decimal)estado.Last()["Saldo"]);

            // La nota de débito se anula una vez; una expensa generada no se anula desde acá
            var nd = (int)DatosT2.Pendientes(s, "0001-0005").Single(c => (string)c["CD_CBTE_CONCEPTO"] == "ND")["ID_CBTE"];
            // Return codes: 0 for the first void, -4 for a second try on the same voucher, and -1
            // further down for a generated expensa.
            Assert.Equal(0, (int)s.Llamar("AnularComprobanteUnidad", new { schema = s.Esquema, idComprobante = nd, idUsuario = 1 }));
            Assert.Equal(-4, (int)s.Llamar("AnularComprobanteUnidad", new { schema = s.Esquema, idComprobante = nd, idUsuario = 1 }));
            // With the 50 debit voided, the balance before June holds only the 20 credit, signed
            // negative.
            Assert.Equal(-20m, (decimal)s.Llamar("SaldoAnteriorUnidad", new { schema = s.Esquema, idUnidad = "0001-0005", fechaDesde = new DateTime(2024, 6, 1) }));
            DatosT2.Unidad(s, 6, 100m);
            var expensa = (int)DatosT2.Pendientes(s, "0001-0006").Single()["ID_CBTE"];
            Assert.Equal(-1, (int)s.Llamar("AnularComprobanteUnidad", new { schema = s.Esquema, idComprobante = expensa, idUsuario = 1 }));
        }

        [Fact]
        public void AvisosUnaVezPorUnidadYEncabezadoDeRecibo()
        {
            // Unit 7 is set to type PT and must still appear exactly once among the notices.
            DatosT2.Unidad(s, 7, 100m);
            s.Sql(@"UPDATE unidades SET ""CD_UNIDAD_TIPO"" = 'PT' WHERE ""ID_UNIDAD"" = '0001-0007'");
            var avisos = s.Llamar("CargarAvisosRecibosUnidad", new { schema = s.Esquema, idConsorcio = 1, idPeriodo = "2024-05", incluirSaldoCero = true });
            Assert.Single(avisos, a => (string)a["Unidad"] == "0001-0007");

            // The receipt header keeps the building's tax id and gives the employee's apart
            s.Sql(@"UPDATE consorcios SET ""DS_CONSORCIO_CUIT"" = '30-11111111-1';
                    INSERT INTO proveed (""CD_PROVEEDOR"", ""DS_PROVEED_NOMBRE"", ""DS_PROVEED_CUIT"") VALUES (40, 'Encargado', '20-22222222-2');
                    INSERT INTO convenios (id, numero) VALUES (41, '589/10');
                    INSERT INTO obras_sociales (id, nombre) VALUES (42, 'OSPERYH');
                    INSERT INTO relaciones (id_administracion, id_consorcio, id_empleado, id_convenio, id_obra_social, activa, fecha_ingreso) VALUES (0, 1, 40, 41, 42, true, '2020-01-01')");
            // The header comes from the active relation that ties provider 40 to consorcio 1
            // through agreement 41 and health plan 42.
            var encabezado = s.Llamar("EncabezadoReciboSueldo", new { schema = s.Esquema, idAdministracion = 0, idProveedor = 40, idConsorcio = 1, idPeriodo = "2024-05" });
            Assert.Equal("30-11111111-1 20-22222222-2", encabezado["CuitConsorcio"] + " " + encabezado["CuitProveedor"]);

            // A manual generation that fails says so
            Assert.Equal(Newtonsoft.Json.Linq.JTokenType.Null, s.Llamar("GenerarUnidadesManual", new { schema = s.Esquema, unis = new object[0] }).Type);
        }
    }
}
