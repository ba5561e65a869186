/*
 * Checks cash and bank movements: transfers between accounts, miscellaneous movements and their
 * voiding, and unidentified income paid with several values, including cheques. The constructor
 * seeds a box, a consortium and a supplier through DatosT4. It also adds bank account 5, with
 * CD_CONSORCIO_ASOCIADO -1, and account 6, tied to consortium 2. ON CONFLICT DO NOTHING lets that
 * insert run again for each test on the shared fixture. Cash is read before and after each step
 * through Efectivo, so the checks compare differences rather than absolute totals.
 */
using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class MovimientoscuentasTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public MovimientoscuentasTests(Servicio s)
        {
            this.s = s;
            DatosT4.CajaConsorcioYProveedor(s);
            s.Sql(@"INSERT INTO bancos_cuentas (""CD_BANCO_CUENTA"", ""DS_BANCO_CUENTA_NOMBRE"", ""CD_CONSORCIO_ASOCIADO"") VALUES (5, 'Galicia CC', -1), (6, 'Nación Rivadavia', 2)
                    ON CONFLICT DO NOTHING");
        }

        /// <summary>
        /// Cash ("EF") balance of box 1 as of today.
        /// </summary>
        decimal Efectivo() => (decimal)s.Llamar("SaldoValor", new { schema = s.Esquema, valor = "EF", fecha = DateTime.Today, idCaja = 1 });
        /// <summary>
        /// Asked for tomorrow's date, so movements dated today are counted, as the checks of 500
        /// and then 0 expect.
        /// </summary>
        decimal Banco(int cuenta) => (decimal)s.Llamar("SaldoAnteriorCuenta", new { schema = s.Esquema, idCuenta = cuenta, fecha = DateTime.Today.AddDays(1) });

        [Fact]
        public void MovimientoEntreCuentasPasaEfectivoAlBancoYAnularloLoDevuelve()
        {
            var antes = Efectivo();
            // A single exit of 500 in cash from box 1 and a single entry of 500 as a bank deposit
            // ("BD") into account 5. A positive id is expected back.
            Assert.True((int)s.Llamar("GuardarMovimientoEntreCuentas", new { schema = s.Esquema, idUsuario = 1,
                salidas = new[] { new { Tipo = "EF", Caja = 1, Monto = 500m } },
                entradas = new[] { new { Tipo = "BD", Caja = 5, Banco = "007", Titular = "Consorcio", Monto = 500m } } }) > 0);
            Assert.Equal(antes - 500m, Efectivo());
            Assert.Equal(500m, Banco(5));

            // Filtering by account 5 and today finds exactly this transfer. The origin is reported
            // as the box's name and the destination as the account's name.
            var mov = s.Llamar("ObtenerMovimientosEntreCuentas", new { schema = s.Esquema, desde = DateTime.Today, hasta = DateTime.Today, anulados = false, codigo = "", idCuenta = 5 }).Single();
            Assert.Equal("Caja central", (string)mov["CuentaOrigen"]);
            Assert.Equal("Galicia CC", (string)mov["CuentaDestino"]);

            // The entry is saved right after the exit; both are voided together
            Assert.Equal("", (string)s.Llamar("AnularMovimiento", new { schema = s.Esquema, idMov1 = (int)mov["Id"], idMov2 = (int)mov["Id"] + 1, idUsuario = 1 }));
            Assert.Equal(antes, Efectivo());
            Assert.Equal(0m, Banco(5));
        }

        [Fact]
        public void MovimientosVariosMuevenLaCajaYSeAnulanUnaSolaVez()
        {
            var antes = Efectivo();
            // The helper returns the new movement's id. The balance check shows that type 0 adds
            // its 1000 to the cash.
            var id = DatosT4.MovimientoVario(s, 0, "Alquiler cochera", 12, 1000m);
            Assert.Equal(antes + 1000m, Efectivo());
            Assert.Equal("", (string)s.Llamar("AnularMovimiento", new { schema = s.Esquema, idMov1 = id, idMov2 = -1, idUsuario = 1 }));
            Assert.Equal(antes, Efectivo());
            // Voiding the same id a second time returns this message instead of an empty string.
            Assert.Equal("El movimiento ya se encuentra anulado.", (string)s.Llamar("AnularMovimiento", new { schema = s.Esquema, idMov1 = id, idMov2 = -1, idUsuario = 1 }));

            // A bank account tied to another building cannot pay this building's expenses: nothing is written
            Assert.Equal(-2, (int)s.Llamar("GuardarMovimientosVarios", new { schema = s.Esquema, tipo = 1, idUsuario = 1, idCaja = 1,
                detalles = new[] { new { Linea = 0, Descripcion = "Pintura", Importe = 1000m, IdConsorcio = 1, IdSubrubro = 14, IdUnidad = "" } },
                lineasPago = new[] { new { CodigoValor = "BD", MontoValor = 1000m, NumeroValor = "77", DatosValor = new { CodigoBanco = "011", CodigoBancoCuenta = 6m } } } }));
            // -2 is the result expected when paying from account 6, which belongs to consortium 2,
            // for a line of consortium 1. The empty listing for subrubro 14 confirms that no
            // movement was kept.
            Assert.Empty(s.Llamar("ObtenerMovimientosVarios", new { schema = s.Esquema, tipo = -1, consorcio = 1, unidad = "", subrubro = 14, desde = DateTime.Today, hasta = DateTime.Today.AddDays(1) }));
        }

        /// <summary>
        /// Inserts a received cheque ("CH", state 'R', bank 007, 300) under the given ID_VALOR and
        /// returns the generated id of that row. Each test passes its own ID_VALOR, so the lookup
        /// finds its own cheque.
        /// </summary>
        int Cheque(string id)
        {
            s.Sql(@"INSERT INTO caja_valores (""ID_VALOR"", ""CD_VALOR"", ""CD_VALOR_ESTADO"", ""CD_BANCO"", ""VL_IMPORTE"") VALUES (@p1, 'CH', 'R', '007', 300)", id);
            return (int)s.Valor(@"SELECT id FROM caja_valores WHERE ""ID_VALOR"" = @p1", id);
        }

        [Fact]
        public void IngresoNoIdentificadoConChequeEnCarteraYOtroMedio()
        {
            var cheque = Cheque("CH-007-55");
            var detalle = new { Linea = 0, Descripcion = "Depósito sin identificar", Importe = 600m, IdConsorcio = -2, IdSubrubro = 12, IdUnidad = "" };
            // Three payment lines, 200 + 300 + 100 = 600, match the single detail of 600 for
            // consortium -2. The cheque line points at the stored cheque through IdCheque, and 0
            // is the expected result.
            Assert.Equal(0, (int)s.Llamar("GuardarMovimientosVarios", new { schema = s.Esquema, tipo = 0, idUsuario = 1, idCaja = 1, detalles = new[] { detalle },
                lineasPago = new object[] {
                    new { CodigoValor = "EF", CodigoBanco = "000", MontoValor = 200m, VencimientoValor = DateTime.Today },
                    new { CodigoValor = "CH", MontoValor = 300m, NumeroValor = "55", IdCheque = cheque, TitularValor = "Paz", VencimientoValor = DateTime.Today, DatosValor = new { CodigoBanco = "007" } },
                    new { CodigoValor = "TR", MontoValor = 100m, VencimientoValor = DateTime.Today, DatosValor = new { CodigoBanco = "011" } } } }));
            // The highest id is taken to be the movement just saved.
            var mov = (int)s.Valor("SELECT max(id) FROM movimientos");
            // The reconciliation of the unidentified line names the cash value of the movement
            Assert.Equal("EF-000-" + mov.ToString("00000000"), (string)s.Valor(@"SELECT id_valor FROM conciliaciones WHERE ""idMovimiento"" = @p1", mov));
            // Each value is in the movement: the cheque already stored and the last line too
            Assert.Equal(3L, (long)s.Valor(@"SELECT count(*) FROM caja_movim_valores WHERE ""ID_MOVIM"" = @p1", mov));
            // The stored cheque is linked through id_cheque to this movement's id.
            Assert.Equal(mov, (int)s.Valor(@"SELECT ""ID_MOVIM"" FROM caja_movim_valores WHERE id_cheque = @p1", cheque));
        }

        [Fact]
        public void SepararMovimientosNoIdentificadosYConCheques()
        {
            var cheque = Cheque("CH-007-66");
            // Builds an unidentified detail line for consortium -2. The three amounts, 200, 300
            // and 400, each equal one of the payment lines below.
            object Detalle(decimal importe) => new { Linea = 0, Descripcion = "Separado", Importe = importe, IdConsorcio = -2, IdSubrubro = 12, IdUnidad = "" };
            // The lines are expected to end up as separate movements, all described as "Separado",
            // so the checks below tell them apart by lowest and highest id.
            Assert.Equal(0, (int)s.Llamar("SepararYGuardarMovimientosVarios", new { schema = s.Esquema, tipo = 0, idUsuario = 1, idCaja = 1,
                detalles = new[] { Detalle(200m), Detalle(300m), Detalle(400m) },
                lineasPago = new object[] {
                    new { CodigoValor = "EF", CodigoBanco = "000", MontoValor = 200m, VencimientoValor = DateTime.Today },
                    new { CodigoValor = "CH", CodigoBanco = "007", MontoValor = 300m, NumeroValor = "66", IdCheque = cheque, TitularValor = "Paz", VencimientoValor = DateTime.Today, DatosValor = new { CodigoBanco = "007" } },
                    new { CodigoValor = "CH", CodigoBanco = "007", MontoValor = 400m, NumeroValor = "-1", IdCheque = 0, TitularValor = "Sosa", VencimientoValor = DateTime.Today, DatosValor = new { CodigoBanco = "007" } } } }));
            // The lowest id among them is taken as the cash movement, whose reconciliation names
            // its value with the id padded to eight digits.
            var efectivo = (int)s.Valor("SELECT min(id) FROM movimientos WHERE descripcion = 'Separado'");
            Assert.Equal("EF-000-" + efectivo.ToString("00000000"), (string)s.Valor(@"SELECT id_valor FROM conciliaciones WHERE ""idMovimiento"" = @p1", efectivo));
            // The cheque already stored is a value of its movement
            Assert.Equal(1L, (long)s.Valor("SELECT count(*) FROM caja_movim_valores WHERE id_cheque = @p1", cheque));
            // A cheque without number takes its movement's id, in the box and in the movement alike
            var sinNumero = (int)s.Valor("SELECT max(id) FROM movimientos WHERE descripcion = 'Separado'");
            // Worked form: for movement id N, the unnumbered cheque's value id is "CH-007-N", with
            // no zero padding, unlike the cash value's.
            Assert.Equal("CH-007-" + sinNumero, (string)s.Valor(@"SELECT ""ID_VALOR"" FROM caja_movim_valores WHERE ""ID_MOVIM"" = @p1", sinNumero));
            // The same value id is expected on the caja_valores row, found by its holder Sosa.
            Assert.Equal("CH-007-" + sinNumero, (string)s.Valor(@"SELECT ""ID_VALOR"" FROM caja_valores WHERE ""DS_TITULAR"" = 'Sosa'"));
        }
    }
}
