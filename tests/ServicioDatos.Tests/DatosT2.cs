using Newtonsoft.Json.Linq;
using System;

namespace ServicioDatos.Tests
{
    /// <summary>
    /// Filas comunes de las pruebas de unidades, cobranzas y distribución: el consorcio 1 con su período
    /// 2024-05 en curso y su grupo principal, el usuario 1 y la caja 1 (una vez por esquema); unidades con sus expensas.
    /// </summary>
    static class DatosT2
    {
        public static void Consorcio(Servicio s)
        {
            s.Sql(@"DO $$ BEGIN IF NOT EXISTS (SELECT 1 FROM consorcios) THEN
                    INSERT INTO consorcios (""CD_CONSORCIO"", ""DS_CONSORCIO_NOMBRE"", activo) VALUES (1, 'Edificio', true);
                    INSERT INTO periodos (""idConsorcio"", periodo, ""enCurso"", vencimiento) VALUES (1, '2024-05', true, '2024-06-10');
                    INSERT INTO liquida_grupos (""CD_CONSORCIO"", ""CD_LIQUIDA_GRUPO"", ""DS_LIQUIDA_GRUPO"", principal, ""NO_ORDEN"") VALUES (1, 'GA', 'Grupo A', true, 0);
                    INSERT INTO usuarios (""ID_USUARIO"", ""CD_USUARIO"") VALUES (1, 'ana');
                    INSERT INTO cajas (""ID_CAJA"", ""DS_CAJA"", activa) VALUES (1, 'Caja', true);
                    END IF; END $$");
        }

        /// <summary>Unidad N del consorcio 1 ("0001-000N") con una expensa impaga por cada importe.</summary>
        public static string Unidad(Servicio s, int n, params decimal[] expensas)
        {
            var id = "0001-000" + n;
            s.Sql(@"INSERT INTO unidades (""ID_UNIDAD"", ""CD_CONSORCIO"", ""NO_UNIDAD"", ""DS_LIQUIDACION_NOMBRE"") VALUES (@p1, 1, @p2, @p3)", id, "000" + n, "Unidad " + n);
            foreach (var importe in expensas)
                s.Sql(@"INSERT INTO unidades_cbtes (""CD_CBTE"", ""CD_CBTE_CONCEPTO"", ""CD_CONSORCIO"", ""ID_UNIDAD"", ""ID_PERIODO"", ""DS_CBTE_DETALLE"", ""DT_ALTA"", ""DT_EMISION"", ""DT_VENCE"", ""TP_INGRESO"", ""VL_TOTAL"", ""VL_SALDO"")
                        VALUES ('FC', 'EX', 1, @p1, '2024-05', 'Expensas', '2024-05-01', '2024-05-01', '2024-06-10', 'A', @p2, @p2)", id, importe);
            return id;
        }

        /// <summary>Lo que la unidad puede pagar, como lo pide la pantalla de cobranzas.</summary>
        public static JArray Pendientes(Servicio s, string unidad) =>
            (JArray)s.Llamar("ComprobantesParaCobranzas", new { schema = s.Esquema, idConsorcio = 1, idUnidad = unidad, fecha = DateTime.Today, calcularIntereses = false });

        /// <summary>Cobra aPagar del primer comprobante con tanto efectivo; devuelve los recibos.</summary>
        public static string Cobrar(Servicio s, JArray cbtes, decimal aPagar, decimal efectivo, string unidad)
        {
            cbtes[0]["aPagar"] = aPagar;
            return (string)s.Llamar("GuardarCobranza", new { schema = s.Esquema, cbtes, lineasPago = new[] { new { CodigoValor = "EF", MontoValor = efectivo, VencimientoValor = DateTime.Today } },
                totalValores = 0m, totalEfectivo = efectivo, totalPago = aPagar, PagoCompensado = false, totalACuenta = 0m, idUsuario = 1, idCaja = 1, consorcio = 1, unidad, fecha = (DateTime?)null });
        }
    }
}
