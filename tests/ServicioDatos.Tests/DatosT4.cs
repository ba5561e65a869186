using System;
using System.Linq;

namespace ServicioDatos.Tests
{
    /// <summary>Rows shared by the tests of payments and cash movements.</summary>
    static class DatosT4
    {
        /// <summary>User 1 (admin) working at box 1, building 1 with its period in course (2024-05) and supplier 1; once per schema.</summary>
        public static void CajaConsorcioYProveedor(Servicio s)
        {
            s.Sql(@"DO $$ BEGIN IF NOT EXISTS (SELECT 1 FROM usuarios) THEN
                    INSERT INTO usuarios (""ID_USUARIO"", ""CD_USUARIO"") VALUES (1, 'admin');
                    INSERT INTO cajas (""ID_CAJA"", ""DS_CAJA"", activa) VALUES (1, 'Caja central', true);
                    INSERT INTO usuarios_caja (""ID"", ""ID_USUARIO"", ""ID_CAJA"") VALUES (1, 1, 1);
                    INSERT INTO consorcios (""CD_CONSORCIO"", ""DS_CONSORCIO_NOMBRE"", activo) VALUES (1, 'Rivadavia 1234', true);
                    INSERT INTO periodos (""idConsorcio"", periodo, ""enCurso"") VALUES (1, '2024-05', true);
                    INSERT INTO proveed (""CD_PROVEEDOR"", ""DS_PROVEED_NOMBRE"", ""CD_PROVEED_ESTADO"") VALUES (1, 'Limpieza Total', 'V');
                    END IF; END $$");
        }

        /// <summary>An income (tipo 0) or expense (1) of building 1 on one account, paid in cash at box 1; returns its movement.</summary>
        public static int MovimientoVario(Servicio s, int tipo, string descripcion, int cuenta, decimal importe)
        {
            s.Llamar("GuardarMovimientosVarios", new { schema = s.Esquema, tipo, idUsuario = 1, idCaja = 1,
                detalles = new[] { new { Linea = 0, Descripcion = descripcion, Importe = importe, IdConsorcio = 1, IdSubrubro = cuenta, IdUnidad = "", IdConcepto = -1,
                                         IdProveedor = -1, IdRecibo = -1, IdValor = -1, IdCbteDetalle = -1, AplicacionPago = -1 } },
                lineasPago = new[] { new { CodigoValor = "EF", MontoValor = importe, VencimientoValor = DateTime.Today } } });
            return (int)s.Llamar("ObtenerMovimientosVarios", new { schema = s.Esquema, tipo, consorcio = 1, unidad = "", subrubro = cuenta, desde = DateTime.Today,
                hasta = DateTime.Today.AddDays(1) }).Last()["IdMovimiento"];
        }
    }
}
