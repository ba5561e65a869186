using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class CobranzasTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public CobranzasTests(Servicio s) { this.s = s; DatosT2.Consorcio(s); }

        JArray Pendientes(string unidad) => DatosT2.Pendientes(s, unidad);
        string Cobrar(JArray cbtes, decimal aPagar, decimal efectivo, string unidad) => DatosT2.Cobrar(s, cbtes, aPagar, efectivo, unidad);

        [Fact]
        public void CobrarParteDeLaExpensaDejaElResto()
        {
            var unidad = DatosT2.Unidad(s, 1, 1000m);
            var recibo = int.Parse(Cobrar(Pendientes(unidad), 400m, 400m, unidad));

            Assert.Equal(600m, (decimal)Pendientes(unidad).Single()["VL_SALDO"]);
            var cobranza = s.Llamar("ReporteCobranza", new { schema = s.Esquema, consorcio = 1, periodo = "2024-05", usuario = 0, mostrar_anulados = false }).Single(c => (int)c["IdRecibo"] == recibo);
            Assert.Equal(400m, (decimal)cobranza["Importe"]);
            Assert.Equal(new[] { recibo }, s.Llamar("ObtenerRecibosMovimiento", new { schema = s.Esquema, idMovimiento = (int)cobranza["IdMovimiento"] }).Select(r => (int)r));
        }

        [Fact]
        public void PagoMayorQueLaExpensaQuedaACuenta()
        {
            var unidad = DatosT2.Unidad(s, 2, 1000m);
            Cobrar(Pendientes(unidad), 1000m, 1200m, unidad);

            var credito = Pendientes(unidad).Single();
            Assert.Equal(-3, (int)credito["idConcepto"]);
            Assert.Equal(-200m, (decimal)credito["saldoSumado"]);
            Assert.Equal(-200m, (decimal)s.Llamar("SaldoAnteriorUnidad", new { schema = s.Esquema, idUnidad = unidad, fechaDesde = DateTime.Now.AddDays(1) }));
            // The excess is on account with the sign of every on-account record, on its line and on the receipt
            Assert.Equal(-200m, (decimal)s.Valor(@"SELECT ""VL_ACUENTA"" FROM unidades_recibos WHERE ""ID_UNIDAD"" = @p1 AND ""CD_CBTE_CONCEPTO"" = 'PC'", unidad));
            Assert.Equal(-200m, (decimal)s.Valor(@"SELECT ""aCuenta"" FROM unidades_recibo WHERE ""idUnidad"" = @p1", unidad));
        }

        [Fact]
        public void CobranzaDeDosPeriodosConUnChequeEnCartera()
        {
            var unidad = DatosT2.Unidad(s, 5, 1000m);
            s.Sql(@"INSERT INTO unidades_cbtes (""CD_CBTE"", ""CD_CBTE_CONCEPTO"", ""CD_CONSORCIO"", ""ID_UNIDAD"", ""ID_PERIODO"", ""DS_CBTE_DETALLE"", ""DT_ALTA"", ""DT_EMISION"", ""DT_VENCE"", ""TP_INGRESO"", ""VL_TOTAL"", ""VL_SALDO"")
                    VALUES ('FC', 'EX', 1, @p1, '2024-04', 'Expensas', '2024-04-01', '2024-04-01', '2024-05-10', 'A', 500, 500);
                    INSERT INTO caja_valores (""ID_VALOR"", ""CD_VALOR"", ""CD_VALOR_ESTADO"", ""CD_BANCO"", ""NO_VALOR"", ""VL_IMPORTE"") VALUES ('CH-007-77', 'CH', 'R', '007', 77, 1500)", unidad);
            var cheque = (int)s.Valor(@"SELECT id FROM caja_valores WHERE ""ID_VALOR"" = 'CH-007-77'");
            var cbtes = DatosT2.Pendientes(s, unidad);
            foreach (var c in cbtes)
                c["aPagar"] = c["VL_SALDO"];
            var lineasPago = new[] { new { CodigoValor = "CH", MontoValor = 1500m, NumeroValor = "77", IdCheque = cheque, TitularValor = "Paz", VencimientoValor = DateTime.Today, DatosValor = new { CodigoBanco = "007" } } };
            var recibo = int.Parse((string)s.Llamar("GuardarCobranza", new { schema = s.Esquema, cbtes, lineasPago, totalValores = 1500m, totalEfectivo = 0m, totalPago = 1500m, PagoCompensado = false,
                totalACuenta = 0m, idUsuario = 1, idCaja = 1, consorcio = 1, unidad, fecha = (DateTime?)null }));

            // The cheque already in the box is a value of the collection's movement
            Assert.Equal(1500m, (decimal)s.Valor(@"SELECT sum(""VL_IMPORTE"") FROM caja_movim_valores WHERE id_cheque = @p1", cheque));
            // One line per receipt, with what both periods collected and the unit's name
            var linea = s.Llamar("ReporteCobranzaNuevo", new { schema = s.Esquema, consorcio = 1, periodo = "", usuario = -1, especial = -1, unidad,
                desde = DateTime.Today, hasta = DateTime.Today.AddDays(1) }).Single(l => (int)l["IdRecibo"] == recibo);
            Assert.Equal(1500m, (decimal)linea["Importe"]);
            Assert.StartsWith("0005-", (string)linea["NombreUnidad"]);
        }

        [Fact]
        public void PagoParcialSeRepartePorPartesEntreExpensaEIntereses()
        {
            var unidad = DatosT2.Unidad(s, 4, 1000m);
            s.Sql("UPDATE periodos SET interes = 10");
            var cbtes = (JArray)s.Llamar("ComprobantesParaCobranzas", new { schema = s.Esquema, idConsorcio = 1, idUnidad = unidad, fecha = DateTime.Today, calcularIntereses = true });
            Assert.Equal(1100m, (decimal)cbtes[0]["saldoSumado"]);
            Cobrar(cbtes, 550m, 550m, unidad);

            var pendiente = Pendientes(unidad).Single();
            Assert.Equal(500m, (decimal)pendiente["VL_SALDO"]);
            Assert.Equal(50m, (decimal)pendiente["intereses"]);
            Assert.Equal(550m, (decimal)s.Llamar("SaldoAnteriorUnidad", new { schema = s.Esquema, idUnidad = unidad, fechaDesde = DateTime.Now.AddDays(1) }));
        }

        [Fact]
        public void CobranzaConSaldoDesactualizadoNoSeGuarda()
        {
            var unidad = DatosT2.Unidad(s, 3, 1000m);
            var cbtes = Pendientes(unidad);
            var id = (int)cbtes[0]["ID_CBTE"];
            var saldos = new[] { new { Key = id, Value = 1000m } };
            Assert.True((bool)s.Llamar("PuedeCobrarse", new { schema = s.Esquema, cbtes = saldos, recibos = (object)null }));

            s.Sql(@"UPDATE unidades_cbtes SET ""VL_SALDO"" = 700 WHERE ""ID_CBTE"" = @p1", id);
            Assert.False((bool)s.Llamar("PuedeCobrarse", new { schema = s.Esquema, cbtes = saldos, recibos = (object)null }));
            Assert.Null(Cobrar(cbtes, 1000m, 1000m, unidad));
            Assert.Equal(700m, (decimal)Pendientes(unidad).Single()["VL_SALDO"]);

            // Every receipt sent is checked, not only the last one
            s.Sql(@"INSERT INTO unidades_recibos (""ID_RECIBO"", ""noLinea"", ""LG_ANULADO"", ""VL_SALDO"") VALUES (900, 0, true, -50), (901, 0, false, -30)");
            var recibos = new[] { new { Id = 900, Linea = 0, Saldo = -50m }, new { Id = 901, Linea = 0, Saldo = -30m } };
            Assert.False((bool)s.Llamar("PuedeCobrarse", new { schema = s.Esquema, cbtes = (object)null, recibos }));
        }
    }
}
