using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ModeloDatos;
using ModeloDatos.Tipos;

namespace ServicioDatos.Azure
{
    public partial class Service
    {
        /// <summary>
        /// Lo cobrado (líneas de recibos de unidades no anulados) de un consorcio entre dos períodos "yyyy-MM" inclusive
        /// (vacío o null: sin límite), de una unidad o de todas ("00-000" o vacío).
        /// agrupacion: 0 por concepto y período, 1 solo por concepto, 2 solo por período.
        /// </summary>
        public IList<TCobranzaPorConcepto> ObtenerCobranzasPorConcepto(string schema, int idConsorcio, string idUnidad, string desde, string hasta, Int16 agrupacion)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                bool todasLasUnidades = string.IsNullOrEmpty(idUnidad) || idUnidad == "00-000";
                var lineas = (from d in contexto.movimientos_detalle
                              join m in contexto.movimientos on d.idMovimiento equals m.id
                              join r in contexto.unidades_recibo on new { Recibo = d.idRecibo, Movimiento = d.idMovimiento } equals new { Recibo = r.idRecibo, Movimiento = r.idMovimiento }
                              join c in contexto.conceptosfacturacion on d.idConcepto equals (int?)c.id into cs
                              from c in cs.DefaultIfEmpty()
                              where d.idConsorcio == idConsorcio && !m.anulado && d.anulado != true && !r.anulado
                                  && (todasLasUnidades || d.idUnidad == idUnidad)
                              select new { d.idPeriodo, d.idConcepto, Nombre = c != null ? c.nombre : null, d.importe }).ToList();

                // Los períodos "yyyy-MM" se comparan como texto.
                lineas = lineas.Where(l => (string.IsNullOrEmpty(desde) || string.CompareOrdinal(l.idPeriodo, desde) >= 0)
                    && (string.IsNullOrEmpty(hasta) || string.CompareOrdinal(l.idPeriodo, hasta) <= 0)).ToList();

                return lineas
                    .Select(l => new
                    {
                        Concepto = agrupacion == 2 ? "" : (l.idConcepto == -2 ? "Intereses" : l.Nombre ?? "Otros"),
                        Periodo = agrupacion == 1 ? "" : l.idPeriodo,
                        l.importe
                    })
                    .GroupBy(l => new { l.Concepto, l.Periodo })
                    .Select(g => new TCobranzaPorConcepto { Concepto = g.Key.Concepto, Periodo = g.Key.Periodo, Importe = g.Sum(l => l.importe) })
                    .OrderBy(c => c.Periodo).ThenBy(c => c.Concepto)
                    .ToList();
            }
        }

        /// <summary>
        /// Lee las cobranzas de un archivo de cobranzas guardado (archivos_cobranzas) según el formato de cada medio de pago
        /// y busca el consorcio y la unidad de cada una. El código de pago son 4 dígitos de consorcio seguidos del número de unidad.
        /// Las líneas que no son de ningún medio o no se pueden leer (encabezados, totales) se saltean.
        /// Cada fila: linea, medio, codigo, idConsorcio, consorcio, idUnidad, unidad, fecha, importe, encontrada.
        /// </summary>
        public IList<System.Collections.Generic.Dictionary<string, object>> ObtenerCobranzasDeArchivo(string schema, int idArchivo, IList<MedioPago> configTodos)
        {
            var result = new List<Dictionary<string, object>>();
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                var archivo = contexto.archivos_cobranzas.FirstOrDefault(a => a.id == idArchivo);
                if (archivo == null || archivo.archivo == null || configTodos == null || configTodos.Count == 0)
                {
                    return result;
                }

                var texto = Encoding.GetEncoding(28591).GetString(archivo.archivo);
                var lineas = texto.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                var consorcios = new Dictionary<int, consorcios>();
                var unidadesPorConsorcio = new Dictionary<int, List<unidades>>();

                for (int nroLinea = 0; nroLinea < lineas.Length; nroLinea++)
                {
                    var linea = lineas[nroLinea];
                    var medio = configTodos.FirstOrDefault(m => string.IsNullOrEmpty(m.Prefijo) || linea.StartsWith(m.Prefijo));
                    if (medio == null || linea.Length < medio.InicioCodigo + medio.LargoCodigo || linea.Length < medio.InicioImporte + medio.LargoImporte)
                        continue;

                    var codigo = linea.Substring(medio.InicioCodigo, medio.LargoCodigo).Trim();
                    long importeEntero;
                    int idConsorcio, numeroUnidad;
                    if (codigo.Length < 5
                        || !Int32.TryParse(codigo.Substring(0, 4), out idConsorcio)
                        || !Int32.TryParse(codigo.Substring(4), out numeroUnidad)
                        || !Int64.TryParse(linea.Substring(medio.InicioImporte, medio.LargoImporte).Trim(), out importeEntero))
                        continue;

                    DateTime fecha;
                    DateTime? fechaPago = null;
                    if (!string.IsNullOrEmpty(medio.FormatoFecha) && linea.Length >= medio.InicioFecha + medio.FormatoFecha.Length
                        && DateTime.TryParseExact(linea.Substring(medio.InicioFecha, medio.FormatoFecha.Length), medio.FormatoFecha, CultureInfo.InvariantCulture, DateTimeStyles.None, out fecha))
                        fechaPago = fecha;

                    if (!consorcios.ContainsKey(idConsorcio))
                    {
                        consorcios[idConsorcio] = contexto.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == idConsorcio);
                        unidadesPorConsorcio[idConsorcio] = CargarUnidadesDeConsorcio(contexto, idConsorcio);
                    }
                    var consorcio = consorcios[idConsorcio];
                    // Como en ObtenerUnidadesConSaldoDeArchivo, el número de unidad se compara sin ceros a la izquierda.
                    var unidad = unidadesPorConsorcio[idConsorcio].FirstOrDefault(u => u.NO_UNIDAD != null && u.NO_UNIDAD.TrimStart('0') == numeroUnidad.ToString());

                    result.Add(new Dictionary<string, object>
                    {
                        { "linea", nroLinea + 1 },
                        { "medio", medio.Nombre },
                        { "codigo", codigo },
                        { "idConsorcio", idConsorcio },
                        { "consorcio", consorcio != null ? string.Format("{0} - {1}", consorcio.CD_CONSORCIO, consorcio.DS_CONSORCIO_NOMBRE) : "" },
                        { "idUnidad", unidad != null ? unidad.ID_UNIDAD : "" },
                        { "unidad", unidad != null ? string.Format("{0}-{1}{2}, {3}", unidad.NO_UNIDAD, unidad.DS_PISO, unidad.DS_LETRA, unidad.DS_LIQUIDACION_NOMBRE) : "" },
                        { "fecha", fechaPago },
                        { "importe", importeEntero / (decimal)Math.Pow(10, medio.DecimalesImporte) },
                        { "encontrada", unidad != null }
                    });
                }
            }
            return result;
        }
    }
}
