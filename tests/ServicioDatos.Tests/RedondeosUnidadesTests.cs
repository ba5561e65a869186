using System;
using System.Linq;
using Xunit;

namespace ServicioDatos.Tests
{
    public class RedondeosUnidadesTests : IClassFixture<Servicio>
    {
        readonly Servicio s;
        public RedondeosUnidadesTests(Servicio s) { this.s = s; DatosT2.Consorcio(s); }

        decimal[] Saldos() => new[] { "0001-0001", "0001-0002" }
            .Select(u => (decimal)s.Llamar("SaldoAnteriorUnidad", new { schema = s.Esquema, idUnidad = u, fechaDesde = DateTime.Now.AddDays(1) })).ToArray();

        [Fact]
        public void RedondearLosSaldosYRevertirlo()
        {
            DatosT2.Unidad(s, 1, 100.40m);
            DatosT2.Unidad(s, 2, 100.70m);
            s.Sql(@"INSERT INTO conceptosfacturacion (idconsorcio, codigo, nombre, modalidad) VALUES (-1, 'ND', 'Nota de débito', 2), (-1, 'NC', 'Nota de crédito', 2)");

            // Tipo 2: al entero, más el número de la unidad en centavos
            var lineas = s.Llamar("CargarRedondeoUnidades", new { schema = s.Esquema, idConsorcio = 1, idUnidad = "00-000", idTipo = 2 });
            Assert.Equal(new[] { 100.01m, 101.02m }, lineas.Select(l => (decimal)l["SaldoFinal"]));
            Assert.Equal(new[] { -0.39m, 0.32m }, lineas.Select(l => (decimal)l["Redondeo"]));

            // Tipo 1: al entero, con una nota de crédito o de débito por la diferencia
            Assert.True((bool)s.Llamar("RedondeoAutomatico", new { schema = s.Esquema, idConsorcio = 1, tipo = 1, usuario = "ana" }));
            Assert.Equal(new[] { 100m, 101m }, Saldos());

            // Se revierte el redondeo que nadie pagó; el ya cobrado queda
            s.Sql(@"UPDATE unidades_cbtes SET ""VL_SALDO"" = 0 WHERE ""TP_INGRESO"" = 'R' AND ""ID_UNIDAD"" = '0001-0002'");
            Assert.True((bool)s.Llamar("RevertirRedondeo", new { schema = s.Esquema, idConsorcio = 1, idUsuario = 1 }));
            Assert.Equal(new[] { 100.40m, 101m }, Saldos());
        }
    }
}
