namespace ServicioDatos.Azure.Code
{
    /// <summary>
    /// Consultas de SQL de los reportes de movimientos. Los parámetros son los de
    /// NombresPropiedades.Mensajes (@nombre) y las columnas las de NombresPropiedades.Propiedades;
    /// @id_movimiento es una lista de ids separados por coma, p. ej. "12,15,40".
    /// </summary>
    public static class QueryConstants
    {
        /// <summary>
        /// Líneas de los movimientos pedidos hasta el período @periodo_detalle ("yyyy-MM"), con su
        /// encabezado y consorcio. Con @identificador distinto de "" solo las de los movimientos
        /// que tienen ese valor de caja (ID_VALOR).
        /// </summary>
        public const string ObtenerMovimientosDetalle = @"
SELECT md.""idMovimiento"", md.""idMovimiento""::text AS movimiento, md.""nroLinea"", md.""idPeriodo"",
       md.""idConsorcio"", c.""DS_CONSORCIO_NOMBRE"" AS consorcio, md.""idUnidad"", md.""idSubrubro"", md.""idProveedor"",
       md.""idConcepto"", md.""aplicacionPago"", md.descripcion, md.importe,
       m.fecha, m.tipo, m.""tipoDoc"", m.descripcion AS ""descripcionMovimiento"", m.total, m.anulado
FROM movimientos_detalle md
JOIN movimientos m ON m.id = md.""idMovimiento""
LEFT JOIN consorcios c ON c.""CD_CONSORCIO"" = md.""idConsorcio""
WHERE md.""idMovimiento"" = ANY (string_to_array(@id_movimiento, ',')::int[])
  AND md.""idPeriodo"" <= @periodo_detalle
  AND (@identificador = '' OR EXISTS (SELECT 1 FROM caja_movim_valores v WHERE v.""ID_MOVIM"" = md.""idMovimiento"" AND v.""ID_VALOR"" = @identificador))
ORDER BY md.""idMovimiento"", md.""nroLinea"";";

        /// <summary>
        /// Encabezado de cada línea de los movimientos pedidos del año @periodo_detalle ("yyyy"):
        /// move (id del movimiento), line (número de línea) y movimiento, la columna que el reporte
        /// agrega a las líneas que no tienen valores. Con @identificador distinto de "" solo los
        /// movimientos que tienen ese valor de caja.
        /// </summary>
        public const string ObtenerMovimientosEncabezado = @"
SELECT m.id AS move, md.""nroLinea"" AS line, m.id::text AS movimiento
FROM movimientos m
JOIN movimientos_detalle md ON md.""idMovimiento"" = m.id
WHERE m.id = ANY (string_to_array(@id_movimiento, ',')::int[])
  AND left(m.""idPeriodoCaja"", 4) = @periodo_detalle
  AND (@identificador = '' OR EXISTS (SELECT 1 FROM caja_movim_valores v WHERE v.""ID_MOVIM"" = m.id AND v.""ID_VALOR"" = @identificador))
ORDER BY m.id, md.""nroLinea"";";

        /// <summary>
        /// Líneas de los movimientos pedidos con cada valor de caja del movimiento y el consorcio
        /// de la línea. La columna Movimiento es "Otros ingresos varios" en las líneas de
        /// movimientos bancarios no identificados (aplicacionPago 16,
        /// TipoAplicacion.TipoOtrosIngresosVarios) y la descripción del movimiento en las demás.
        /// </summary>
        public const string ObtenerMovimientosEncabezadoYValoresYConsorcios = @"
SELECT md.""idMovimiento"", md.""nroLinea"", md.""idMovimiento""::text AS movimiento, md.""idPeriodo"",
       CASE WHEN md.""aplicacionPago"" = 16 THEN 'Otros ingresos varios' ELSE m.descripcion END AS ""Movimiento"",
       m.fecha, v.""CD_VALOR"", v.""ID_VALOR"", v.""NO_VALOR"", v.""CD_BANCO"", v.""VL_IMPORTE"",
       md.""idConsorcio"", c.""DS_CONSORCIO_NOMBRE"" AS consorcio
FROM movimientos_detalle md
JOIN movimientos m ON m.id = md.""idMovimiento""
JOIN caja_movim_valores v ON v.""ID_MOVIM"" = md.""idMovimiento""
LEFT JOIN consorcios c ON c.""CD_CONSORCIO"" = md.""idConsorcio""
WHERE md.""idMovimiento"" = ANY (string_to_array(@id_movimiento, ',')::int[])
ORDER BY md.""idMovimiento"", md.""nroLinea"", v.id;";

        /// <summary>
        /// Líneas no identificadas (idConsorcio -2, sin consorcio asignado) de los movimientos no
        /// anulados con fecha entre @periodo_inicio y @periodo_fin ("yyyy-MM-dd", ambos incluidos).
        /// </summary>
        public const string ObtenerMovimientosNoIdentificadosPeriodoConsorcio = @"
SELECT md.""idMovimiento"", md.""nroLinea"", m.fecha, md.descripcion, md.importe, md.""idPeriodo""
FROM movimientos_detalle md
JOIN movimientos m ON m.id = md.""idMovimiento""
WHERE md.""idConsorcio"" = -2 AND NOT m.anulado AND NOT COALESCE(md.anulado, false)
  AND m.fecha >= CAST(@periodo_inicio AS date) AND m.fecha < CAST(@periodo_fin AS date) + 1
ORDER BY m.fecha, md.""idMovimiento"", md.""nroLinea"";";
    }
}
