/*
 * Payroll settlement data access on the partial Service class, reading and writing liquidacion
 * header rows and their liquidacion_detalle lines. Every method except LimpiarComas opens its own
 * context for the given schema through Modelo.ObtenerContexto and disposes it before returning, so
 * no state is kept between calls besides the database. Read methods either project rows into T*
 * transfer types or return entities whose detail lines have their back-reference to the header
 * cleared. Delete and copy methods write through a single SaveChanges and report the outcome as a
 * string or a nullable bool rather than by throwing.
 */
namespace ServicioDatos.Azure
{
    using Microsoft.Data.Extensions;
    using ModeloDatos;
    using ModeloDatos.Tipos;
    using Newtonsoft.Json;
    using ServicioDatos.Azure;
    using ServicioDatos.Azure.Code;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Entity;
    using System.Data.SqlClient;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Web;
    using System.Text.RegularExpressions;
    using Tipos;
    using Tipos.Tipos;

    public partial class Service : IService
    {

        /// <summary>
        /// When soloConceptosActivos is false the Any subquery is short-circuited and every line of
        /// the settlement is kept. When true, a line is kept only if a conceptos_salariales row
        /// with its id_concepto exists and is active, so lines whose concept row is missing are
        /// dropped too. Lines come back ordered by linea.
        /// </summary>
        public IList<TLiquidacionDetalle> CargarDetalleLiquidacion(string schema, int idLiquidacion, bool soloConceptosActivos)
        {
            using (var db = Modelo.ObtenerContexto(schema))
            {

                return db.liquidacion_detalle.Include("liquidacion").Where(detalle => detalle.liquidacion.id == idLiquidacion
                        && (!soloConceptosActivos || db.conceptos_salariales.Any(c => c.id == detalle.id_concepto && c.activo)))
                    .OrderBy(detalle => detalle.linea)
                    .Select(detalle => new TLiquidacionDetalle()
                {
                    IdConcepto = detalle.id_concepto,
                    IdLiquidacion = detalle.id_liquidacion,
                    MontoBruto = detalle.monto_bruto,
                    MontoNeto = detalle.monto_neto,
                    NombreConcepto = detalle.nombre_concepto,
                    PorcentajeDescuento = detalle.porcentaje_descuento,
                    TotalDescuento = detalle.total_descuento,
                    Linea = detalle.linea
                }).ToList();
            }
        }

        
        public IList<TLiquidacion> CargarLiquidacionesPeriodo(string schema, string periodo, int idRelacion)
        {
            using (var db = Modelo.ObtenerContexto(schema))
            {
                // IdRelacion and Periodo are copied from the parameters rather than from the row;
                // the filter guarantees they match.
                return db.liquidacion.Where(liq=> liq.periodo == periodo && liq.id_relacion == idRelacion)
                    .Select(liq=> new TLiquidacion()
                    {
                        Fecha = liq.fecha,
                        HorasExtra = liq.horas_extra,
                        Id = liq.id,
                        IdAdministracion = liq.id_administracion,
                        IdProveedor = liq.id_proveedor,
                        IdRelacion = idRelacion,
                        IdUsuarioCarga = liq.id_usuario_carga,
                        Periodo = periodo,
                        PorcentajeDescuentos = liq.porcentaje_descuentos,
                        TotalBruto = liq.total_bruto,
                        TotalDescuentos = liq.total_descuentos,
                        TotalNeto = liq.total_neto,
                        Nombre = liq.nombre,
                        ComprobantesGenerados = liq.comprobantes_generados,
                        Data = liq.Data
                    }).ToList();
            }
        }

        /// <summary>
        /// A null or blank periodo leaves the period filter off and lists every settlement of the
        /// relation. Items are ordered by ID descending, so the highest ID comes first.
        /// </summary>
        public IList<ComboItem> LiquidacionesCombos(string schema, int idRelacion, string periodo = null)
        {
            using (var db = Modelo.ObtenerContexto(schema))
            {
                var liquis = db.liquidacion.Where(l => l.id_relacion == idRelacion);

                if (!string.IsNullOrWhiteSpace(periodo))
                {
                    liquis = liquis.Where(l => l.periodo == periodo);
                }

                return liquis
                    .Select(li => new ComboItem() { ID = li.id, Nombre = li.nombre })
                    .OrderByDescending(c => c.ID)
                    .ToList();
            }
        }

        /// <summary>
        /// Returns null when the id is not found. Otherwise it fills the two retention totals and
        /// attaches the detail lines before returning.
        /// </summary>
        public liquidacion CargarLiquidacion(string schema, int idLiquidacion)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var liquidacion = contexto.liquidacion.FirstOrDefault(l => l.id == idLiquidacion);

                if (liquidacion != null)
                {
                    //todos los detalles de la liquidación
                    var detalles = contexto.liquidacion_detalle.Where(d => d.id_liquidacion == idLiquidacion).ToList();

                    //detalles que sujetos a descuentos
                    var detallesAplicanDescuentos = detalles.Where(d => contexto.conceptos_salariales.Where(c => c.aplican_deducciones).Select(c => c.id).Contains(d.id_concepto));

                    //detalles no sujetos a descuentos
                    var detallesNoAplicanDescuentos = detalles.Where(d => contexto.conceptos_salariales.Where(c => !c.aplican_deducciones).Select(c => c.id).Contains(d.id_concepto));

                    // Example: lines with monto_neto 1000 under a concept that applies deductions
                    // and 200 under one that does not give 1000 sujeto and 200 no sujeto. A line
                    // whose concept row is missing counts in neither total. If a group has no
                    // lines, its property is left unassigned.
                    if (detallesAplicanDescuentos.Any())
                    {
                        //sumamos los montos netos de los conceptos que tienen aplican_descuentos = true
                        liquidacion.HaberesSujetoRetencion = detallesAplicanDescuentos.Sum(d => d.monto_neto);
                    }
                    if (detallesNoAplicanDescuentos.Any())
                    {
                        //sumamos los montos netos de los conceptos que tienen aplican_descuentos = false
                        liquidacion.HaberesNoSujetoRetencion = detallesNoAplicanDescuentos.Sum(d => d.monto_neto);
                    }

                    // The collection is rebuilt and each line's reference to its header is
                    // cleared, so the returned graph has no cycle from line back to header.
                    liquidacion.liquidacion_detalle = new List<liquidacion_detalle>();
                    foreach (var detalle in detalles)
                    {
                        detalle.liquidacion = null;
                        liquidacion.liquidacion_detalle.Add(detalle);
                    }
                }

                return liquidacion;
            }
        }

        public IList<liquidacion_detalle> CargarLiquidacionDetalles(string schema, int idLiquidacion)
        {
            using (var db = Modelo.ObtenerContexto(schema))
            {
                // Returns the entities themselves, ordered by linea, after their context has been
                // disposed.
                return db.liquidacion_detalle.Where(d => d.id_liquidacion == idLiquidacion).OrderBy(l => l.linea).ToList();
            }
        }

        public IList<TLiquidacionListado> CargarListadoLiquidaciones(string schema, string periodo, int idRelacion)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // A blank periodo skips the period filter, and an idRelacion of -1 or lower skips
                // the relation filter, so both negative values together list every settlement in
                // the schema.
                var filtrarPorPeriodo = (!string.IsNullOrWhiteSpace(periodo));
                // ToList runs before the projection, so the projection runs in memory. Each row
                // then issues its own lookups on proveed and usuarios while the context is open. A
                // missing provider or user yields a null name, and blank Data yields a null
                // ExtraData instead of a deserialization call.
                return contexto.liquidacion.Where(liq => (filtrarPorPeriodo ? liq.periodo == periodo : true) && (idRelacion > -1 ? liq.id_relacion == idRelacion : true)).ToList().Select(liq => new TLiquidacionListado()
                {
                    Fecha = liq.fecha,
                    Id = liq.id,
                    IdAdministracion = liq.id_administracion,
                    IdProveedor = liq.id_proveedor,
                    IdRelacion = liq.id_relacion,
                    IdUsuarioCarga = liq.id_usuario_carga,
                    Periodo = liq.periodo,
                    PorcentajeDescuentos = liq.porcentaje_descuentos,
                    TotalBruto = liq.total_bruto,
                    TotalDescuentos = liq.total_descuentos,
                    TotalNeto = liq.total_neto,
                    Nombre = liq.nombre,
                    ComprobantesGenerados = liq.comprobantes_generados,
                    NombreProveedor = contexto.proveed.FirstOrDefault(p=> p.CD_PROVEEDOR == liq.id_proveedor)?.DS_PROVEED_NOMBRE,
                    NombreUsuarioCarga = contexto.usuarios.FirstOrDefault(u=> u.ID_USUARIO == liq.id_usuario_carga)?.DS_USUARIO,
                    ExtraData = (!string.IsNullOrWhiteSpace(liq.Data) ? JsonConvert.DeserializeObject<ModeloDatos.ExtraDataLiquidacion>(liq.Data) : null)
                }).ToList();
            }
        }

        /// <summary>
        /// Each received line is attached to the new context and then marked for deletion, and a
        /// single SaveChanges commits the whole batch. Callers must compare the result with "OK":
        /// on failure, the exception message is returned instead. An empty list saves nothing and
        /// still returns "OK".
        /// </summary>
        public string EliminarLineasDetalleLiquidacion(string schema, IList<liquidacion_detalle> lineas)
        {
            using (var db = Modelo.ObtenerContexto(schema))
            {
                foreach (var d in lineas)
                {
                    db.liquidacion_detalle.Attach(d);
                    db.liquidacion_detalle.Remove(d);
                }
                try
                {
                    db.SaveChanges();
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
                return "OK";
            }
        }

        /// <summary>
        /// Returns null when the settlement does not exist. It returns true when SaveChanges
        /// reports affected rows, and false when it reports none or throws.
        /// </summary>
        public bool? EliminarLiquidacion(string schema, int idLiquidacion)
        {
            using (var db = Modelo.ObtenerContexto(schema))
            {
                // The detail lines are loaded with the header so they are tracked in the same
                // context when the header is removed.
                var liq = db.liquidacion.Include("liquidacion_detalle").FirstOrDefault(l => l.id == idLiquidacion);
                if (liq == null)
                {
                    return null;
                }
                try
                {
                    db.liquidacion.Remove(liq);
                    return db.SaveChanges() > 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        public IList<TLiquidacionListado> ListadoLiquidaciones(string schema, int idConsorcio, int idProveedor, string periodo, string periodoHasta, bool soloCbtesGenerados, int idAdministracion)
        {
            using (var db = Modelo.ObtenerContexto(schema))
            {
                // Delegates the filtering to the database function liquidacion_listado. Null
                // periods are sent as empty strings.
                return Modelo.EjecutarFuncion<TLiquidacionListado>(db, "liquidacion_listado", new Dictionary<string, object>()
                {
                    { "idConsorcio", idConsorcio },
                    { "idProveedor", idProveedor },
                    { "periodo", periodo??"" },
                    { "periodoHasta", periodoHasta??"" },
                    { "administracion", idAdministracion },
                    { "solo_comprobantes_generados", soloCbtesGenerados }
                })
                .ToList();
            }
        }

        public IList<List<string>> GetMinMaxPeriodoLiquidaciones(string schema, int idAdministracion)
        {
            using (var db = Modelo.ObtenerContexto(schema))
            {
                var periodos = db.liquidacion.Where(l => l.id_administracion == idAdministracion).Select(l => l.periodo).Distinct().ToList();
                var retorno = new List<List<string>>();

                foreach (var p in periodos.OrderByDescending(p => p))
                {
                    retorno.Add(new List<string>() { p });
                }

                retorno.Insert(0, new List<string>() { "[Todos]" });

                return retorno;
            }
        }

        public liquidacion CargarLiquidacionUnicaEnPeriodo(string schema, int idRelacion, string idPeriodo)
        {
            using (var db = Modelo.ObtenerContexto(schema))
            {
                // There is no ordering, so if several settlements share the relation and period,
                // which one is returned is not fixed.
                var liq = db.liquidacion.FirstOrDefault(l => l.id_relacion == idRelacion && l.periodo == idPeriodo);
                if (liq == null)
                {
                    return null;
                }
                var detalles = db.liquidacion_detalle.Where(d => d.id_liquidacion == liq.id).ToList();

                liq.liquidacion_detalle = new List<liquidacion_detalle>();
                foreach (var d in detalles)
                {
                    liq.liquidacion_detalle.Add(d);
                    d.liquidacion = null;
                }

                return liq;
            }
        }

        /// <summary>
        /// An idConsorcio of -1 includes every consorcio of the administration. Results are ordered
        /// by id with their detail lines eagerly loaded, and each line's back-reference is cleared
        /// before returning.
        /// </summary>
        public IList<liquidacion> CargarLiquidacionesCompletasPeriodo(string schema, string periodo, int idAdministracion, int idConsorcio)
        {
            using (var db = Modelo.ObtenerContexto(schema))
            {
                var detalles = db.liquidacion.Include("liquidacion_detalle")
                    .Where(liquidacion => liquidacion.periodo == periodo && liquidacion.id_administracion == idAdministracion
                    && (liquidacion.id_consorcio == idConsorcio || idConsorcio == -1)).OrderBy(liquidacion => liquidacion.id).ToList();

                foreach (var l in detalles)
                {
                    foreach (var d in l.liquidacion_detalle)
                    {
                        d.liquidacion = null;
                    }
                }

                return detalles;
            }
        }

        /// <summary>
        /// The copy is all or nothing. If any requested new name already exists in one of the
        /// source relations, it returns an HTML message listing every conflict and saves nothing.
        /// Otherwise it adds one copy per source and returns "OK".
        /// </summary>
        public string CopiarLiquidaciones(string schema, List<CopiarLiquidacionDTO> copiarLiquidacionDTOs)
        {
            var ids = copiarLiquidacionDTOs.Select(c => c.Id);
            
            Console.WriteLine($"ids: {ids} (DAL)");

            using (var db = Modelo.ObtenerContexto(schema))
            {
                var liquidaciones = db.liquidacion.Include("liquidacion_detalle").Where(l => ids.Contains(l.id)).ToList();

                var nombres = copiarLiquidacionDTOs.Select(c => c.Nombre);
                var idsRelaciones = liquidaciones.Select(l => l.id_relacion).Distinct();
                // Names and relations are matched independently. Example: copying sources from
                // relations 1 and 2 as X and Y is blocked by an existing Y in relation 1, even
                // though Y was requested for the relation 2 source.
                var existentes = db.liquidacion.Where(l => nombres.Contains(l.nombre) && idsRelaciones.Contains(l.id_relacion)).ToList();

                if (existentes.Count > 0 && existentes.Any(l => idsRelaciones.Contains(l.id_relacion)))
                {
                    var resul = "";
                    foreach (var liq in existentes)
                    {
                        if (idsRelaciones.Contains(liq.id_relacion))
                        {
                            var prov = db.proveed.FirstOrDefault(p => p.CD_PROVEEDOR == liq.id_proveedor);
                            var cons = db.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == liq.id_consorcio);

                            // Each conflict names the consorcio and provider of the existing
                            // settlement, falling back to "N/D" when either row is missing.
                            resul += "Ya existe una liquidación con nombre '" + liq.nombre + "' para la relación <b>[" + (cons?.DS_CONSORCIO_NOMBRE ?? "N/D") + "-" + (prov?.DS_PROVEED_NOMBRE ?? "N/D") + "]</b> y no puede repetirse<br /><hr />";
                        }
                    }
                    return resul;
                }

                // DTO ids with no matching settlement produce no copy. If a DTO id appears twice,
                // only the first DTO's name and period are used.
                foreach (var liquidacion in liquidaciones)
                {
                    var copiarDTO = copiarLiquidacionDTOs.FirstOrDefault(c => c.Id == liquidacion.id);
                    var nuevaLiq = liquidacion.Copiar(copiarDTO.Nombre, copiarDTO.Periodo);
                    db.liquidacion.Add(nuevaLiq);
                }

                // All copies are inserted in this one SaveChanges call.
                db.SaveChanges();

                return "OK";
            }
        }

        /// <summary>
        /// Returns null for any value that is not a string, and returns blank strings unchanged.
        /// </summary>
        internal static string LimpiarComas(object valor)
        {
            var texto = valor as string;
            if (texto == null)
            {
                return null;
            }
            if (string.IsNullOrWhiteSpace(texto))
            {
                return texto;
            }

            // The order of these replacements matters. Example: "a , , b" becomes "a,, b" once the
            // spaces before commas are dropped, then "a, b" once repeated commas are collapsed.
            // Another example: "  a ,, b., " ends as "a, b. ", because ".," becomes "." and then
            // only the leading space is stripped.
            texto = Regex.Replace(texto, @"\s+", " ");
            texto = Regex.Replace(texto, @"\s,", ",");
            texto = Regex.Replace(texto, ",+", ",");
            texto = Regex.Replace(texto, @"\.,", ".");
            // A trailing comma is removed together with any whitespace after it, and leading
            // commas or spaces are stripped.
            texto = Regex.Replace(texto, @",\s*$", "");
            texto = Regex.Replace(texto, @"^[,\s]+", "");

            return texto;
        }
    }
}
