/*
 * Covers cancelling movements: filtering the cancellation records, cancelling a pair of movements,
 * and the refusals that PuedeSerAnulado and AnularMovimiento return as messages. Rows are seeded
 * by SQL and through DatosT1.Movimiento. Every refusal comes back as text, and an empty string
 * means the movement was cancelled or can be. The second test fixes the movement sequence, so the
 * counter-movements written by the service have known ids.
 */
using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class AnulacionesTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public AnulacionesTests(Servicio s) { this.s = s; }

        [Fact]
        public void ListadoAnulacionesFiltraPorTipoUsuarioYFechas()
        {
            s.Sql(@"INSERT INTO usuarios (""ID_USUARIO"", ""CD_USUARIO"") VALUES (3, 'ana');
                    INSERT INTO anulaciones (tipo, ""idAnulado"", ""idUsuario"", fecha, descripcion) VALUES
                    (10, 41, 3, '2024-03-05 18:00', 'a'), (10, 42, 4, '2024-03-06', 'b'), (2, 43, 3, '2024-03-06', 'c'), (10, 44, 3, '2024-03-07', 'd')");
            // With tipo 10, usuario -1 and the range 5 to 6 March, rows 41 and 42 match, 43 is
            // dropped for its type 2 and 44 for its date of 7 March. So -1 applies no user filter.
            var porTipo = s.Llamar("ListadoAnulaciones", new { schema = s.Esquema, tipo = 10, usuario = -1, desde = new DateTime(2024, 3, 5), hasta = new DateTime(2024, 3, 6) });
            // User 4 has no row in usuarios, so record 42 shows an empty name between the two
            // spaces.
            Assert.Equal(new[] { "41 ana a", "42  b" }, porTipo.Select(a => a["Id"] + " " + a["Usuario"] + " " + a["Descripcion"]));
            // With tipo -1 all three of user 3's records match across 5 to 7 March, and 42 is left
            // out only because it belongs to user 4.
            var porUsuario = s.Llamar("ListadoAnulaciones", new { schema = s.Esquema, tipo = -1, usuario = 3, desde = new DateTime(2024, 3, 5), hasta = new DateTime(2024, 3, 7) });
            Assert.Equal(new[] { 41, 43, 44 }, porUsuario.Select(a => (int)a["Id"]));
        }

        [Fact]
        public void AnularParDejaContramovimientosChequesYRegistro()
        {
            // setval to 500 makes the next ids from the sequence 501 and 502, which the later
            // assertions use as the counter-movements of 101 and 102.
            s.Sql(@"SELECT setval(pg_get_serial_sequence('movimientos', 'id'), 500);
                    INSERT INTO usuarios (""ID_USUARIO"", ""CD_USUARIO"") VALUES (8, 'caja');
                    INSERT INTO caja_valores (id, ""ID_VALOR"", ""CD_VALOR"", ""CD_VALOR_ESTADO"") VALUES (9, 'CH-9', 'CH', 'P'), (10, 'CH-10', 'CH', 'D')");
            DatosT1.Movimiento(s, 101, 0, "CH", 500, cheque: 9);
            DatosT1.Movimiento(s, 102, 1, "CH", 300, cheque: 10, tipoDoc: 5);
            s.Sql(@"INSERT INTO movimientos_detalle (""idMovimiento"", ""nroLinea"", importe, ""idConsorcio"", ""idPeriodo"") VALUES (101, 1, 500, 2, '2024-03')");

            // An empty string means both movements of the pair were cancelled.
            Assert.Equal("", (string)s.Llamar("AnularMovimiento", new { schema = s.Esquema, idMov1 = 101, idMov2 = 102, idUsuario = 8 }));

            // The assertions expect cheque 9 to go from P to A and cheque 10 to go from D back to
            // P.
            Assert.Equal("A", (string)s.Llamar("CargarValorPorId", new { schema = s.Esquema, idCheque = 9 })["CD_VALOR_ESTADO"]);
            Assert.Equal("P", (string)s.Llamar("CargarValorPorId", new { schema = s.Esquema, idCheque = 10 })["CD_VALOR_ESTADO"]);
            Assert.Equal(500m, (decimal)s.Llamar("ValoresEnMovimiento", new { schema = s.Esquema, idMovimiento = 501 }).Single()["Importe"]);
            Assert.Equal(new[] { "1 Egreso por anulacion. 500" },
                s.Llamar("MovimientoDtallesReporte", new { schema = s.Esquema, idMovimiento = 501 }).Select(d => d["Linea"] + " " + d["Descripcion"] + " " + (int)d["Importe"]));
            // Today to Today finds records written during the call, so the range takes in the
            // whole day. Each movement of the pair gets its own record, and the description
            // differs by kind.
            var hoy = s.Llamar("ListadoAnulaciones", new { schema = s.Esquema, tipo = 10, usuario = 8, desde = DateTime.Today, hasta = DateTime.Today });
            Assert.Equal(new[] { "101 caja Anulacion de movimiento de ingreso/egreso - 101", "102 caja Anulacion de movimiento entre cuentas - 102" },
                hoy.Select(a => a["Id"] + " " + a["Usuario"] + " " + a["Descripcion"]));

            // Cancelling 101 a second time is refused with a message instead of an empty string.
            Assert.Equal("El movimiento ya se encuentra anulado.", (string)s.Llamar("AnularMovimiento", new { schema = s.Esquema, idMov1 = 101, idMov2 = -1, idUsuario = 8 }));
            // 502, the counter-movement written for 102, cannot itself be cancelled.
            Assert.Equal("El movimiento es la anulación de otro movimiento.", (string)s.Llamar("PuedeSerAnulado", new { schema = s.Esquema, idMovimiento = 502 }));
        }

        [Fact]
        public void NoSeAnulaLoCerradoConciliadoOFueraDeCartera()
        {
            s.Sql(@"INSERT INTO periodos (""idConsorcio"", periodo, cerrado) VALUES (4, '2024-01', true);
                    INSERT INTO caja_valores (id, ""ID_VALOR"", ""CD_VALOR"", ""CD_VALOR_ESTADO"") VALUES (30, 'CH-30', 'CH', 'D')");
            // Each movement is set up for one refusal. 201's detail falls in the closed period
            // 2024-01 of consortium 4, 202 is reconciled, and 203 holds cheque 30, seeded in state
            // D. 204 has none of these.
            DatosT1.Movimiento(s, 201, 1, "EF", 80);
            s.Sql(@"INSERT INTO movimientos_detalle (""idMovimiento"", ""nroLinea"", importe, ""idConsorcio"", ""idPeriodo"") VALUES (201, 1, 80, 4, '2024-01')");
            DatosT1.Movimiento(s, 202, 0, "BD", 90, cuenta: 12, conciliado: true);
            DatosT1.Movimiento(s, 203, 0, "CH", 70, cheque: 30);
            DatosT1.Movimiento(s, 204, 0, "EF", 60);

            // An id with no movement gives a message rather than an exception.
            Assert.Equal("El movimiento no existe.", (string)s.Llamar("PuedeSerAnulado", new { schema = s.Esquema, idMovimiento = 999 }));
            Assert.Equal("El movimiento tiene valores conciliados.", (string)s.Llamar("PuedeSerAnulado", new { schema = s.Esquema, idMovimiento = 202 }));
            Assert.Equal("Un cheque del movimiento ya no está en cartera.", (string)s.Llamar("PuedeSerAnulado", new { schema = s.Esquema, idMovimiento = 203 }));
            // A pair stops at its second movement's refusal and leaves the first untouched.
            Assert.Equal("El movimiento está aplicado a un consorcio en un período que se encuentra cerrado.",
                (string)s.Llamar("AnularMovimiento", new { schema = s.Esquema, idMov1 = 204, idMov2 = 201, idUsuario = 1 }));
            Assert.Equal("", (string)s.Llamar("PuedeSerAnulado", new { schema = s.Esquema, idMovimiento = 204 }));
        }
    }
}
