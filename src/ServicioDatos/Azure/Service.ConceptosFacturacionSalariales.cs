/*
 * Reads and writes billing concepts (conceptosfacturacion) per consorcio, the per-unit percentage
 * rows for each concept (liquida_grupo_unidades), and salary concepts (conceptos_salariales).
 * Every method opens its own context through Modelo.ObtenerContexto(schema), so the schema picks
 * the data set and no state is kept between calls. Creating a billing concept also creates one
 * percentage row per unit of its consorcio, starting at 0. The percentage save methods later
 * update those rows; they never add new ones. The billing concept writers run inside a
 * ReadCommitted transaction and report failure by returning null, an empty list or false instead
 * of throwing.
 */
namespace ServicioDatos.Azure
{
    using ModeloDatos;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Entity;
    using System.Dynamic;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Configuration;
    using System.ServiceModel.Description;
    using System.ServiceModel.Web;
    using ServicioDatos.Azure.Code;
    using System.Globalization;
    using System.Transactions;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Npgsql;
    using System.Web.Configuration;
    using System.Configuration;
    using Newtonsoft.Json;
    using EFExtensions;
    using ModeloDatos.Tipos;
    using NLog;
    using Microsoft.ApplicationInsights;

    public partial class Service : IService
    {
        /// <summary>
        /// Carga el concepto de facturación del schema con el id dado
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="idConcepto"></param>
        /// <returns></returns>
        public conceptosfacturacion CargarConceptoFacturacion(string schema, int idConcepto)
        {
            // Returns null when no concept has the given id. The entity is handed back after its
            // context has been disposed.
            using (var context = Modelo.ObtenerContexto(schema))
            {
                return context.conceptosfacturacion.FirstOrDefault(c => c.id == idConcepto);
            }
        }

        /// <summary>
        /// Guarda los datos del concepto de facturación dado
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="concepto">Concepto a guardar</param>
        /// <returns>Devuelve el concepto guardado incluyendo el id. Si el código ya existía devuelve el concepto recibido sin guardarlo.</returns>
        public conceptosfacturacion GuardarConceptoFacturacion(string schema, conceptosfacturacion concepto)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Changes are kept only by the Commit call. Any early return or exception leaves
                // the transaction uncommitted, and disposing it undoes what the earlier
                // SaveChanges calls had already sent.
                using (DbContextTransaction trans = context.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // A null anulado is turned into false before either the insert or
                        // SetValues, so neither path writes null for it.
                        if (concepto.anulado == null)
                        {
                            concepto.anulado = false;
                        }

                        // An id of zero or less marks a new concept; any positive id is treated as
                        // an update of an existing row.
                        if (concepto.id <= 0)
                        {
                            // Comprobar si existe el código
                            var conceptoExistente = context.conceptosfacturacion.FirstOrDefault(c =>
                                c.idconsorcio == concepto.idconsorcio && c.codigo == concepto.codigo);
                            // Duplicates are matched on the pair (idconsorcio, codigo). The
                            // received object comes back unchanged, with its id still zero or
                            // less, which shows that nothing was inserted.
                            if (conceptoExistente != null)
                            {
                                return concepto;
                            }
                            
                            context.conceptosfacturacion.Add(concepto);
                            // This save assigns the generated key to concepto.id, which the unit
                            // rows below need for ID_CONCEPTO.
                            context.SaveChanges();

                            // Adds one percentage row per unit of the consorcio, each with
                            // PC_GRUPO 0. For example, a consorcio with 3 units gets 3 rows. They
                            // are written by the SaveChanges call after the if/else.
                            foreach (var unidad in context.unidades.Where(u => u.CD_CONSORCIO == concepto.idconsorcio).ToList())
                            {
                                var pcgu = new liquida_grupo_unidades();
                                pcgu.CD_CONSORCIO = concepto.idconsorcio;
                                pcgu.ID_CONCEPTO = concepto.id;
                                pcgu.ID_UNIDAD = unidad.ID_UNIDAD;
                                pcgu.PC_GRUPO = 0;
                                context.liquida_grupo_unidades.Add(pcgu);
                            }
                        }
                        else
                        {
                            // Actualizar
                            var conceptoExistente = context.conceptosfacturacion.FirstOrDefault(c => c.id == concepto.id);
                            if (conceptoExistente.codigo != concepto.codigo)
                            {
                                // No puede modificarse el código una vez generado
                                concepto.codigo = conceptoExistente.codigo;
                            }
                            // Only a change of group triggers the check against liquidation
                            // periods; other field changes skip it.
                            if (conceptoExistente.idgrupo != concepto.idgrupo)
                            {
                                //verificar que no haya liquidaciones confeccionadas
                                var periodo = ObtenerPeriodoActualConsorcio(schema, conceptoExistente.idconsorcio);
                                // Any liquidation row for this concept in a period other than the
                                // consorcio's current one blocks the group change.
                                liquida_grupo_periodos liqPeriodo = context.liquida_grupo_periodos.FirstOrDefault(l => l.id_concepto == concepto.id && l.ID_PERIODO != periodo.periodo);
                                if (liqPeriodo != null)
                                {
                                    //tiene liquidaciones confeccionadas en otros periodos, no se cambia el grupo
                                    return conceptoExistente;
                                }

                            }
                            // Copies every scalar value of the incoming concept onto the tracked
                            // row. By this point codigo has already been forced back to the stored
                            // value.
                            context.Entry(conceptoExistente).CurrentValues.SetValues(concepto);
                        }
                        context.SaveChanges();
                        trans.Commit();
                        return concepto;
                    }
                    catch
                    {
                        // Any exception ends here and yields null, for example a positive id that
                        // matches no row (conceptoExistente null) or a null current period. The
                        // open transaction is then rolled back on dispose.
                        return null;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Guarda en masa los conceptos de facturación
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="conceptos">Conceptos de facturación que se quiere guardar</param>
        /// <returns>Devuelve los conceptos de facturación guardados incluyendo la id</returns>
        public IList<conceptosfacturacion> GenerarConceptosFacturacion(string schema, IList<conceptosfacturacion> conceptos)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                using (DbContextTransaction trans = context.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // An id of -1 marks that the consorcio's principal group has not been
                        // loaded yet.
                        liquida_grupos grupo = new liquida_grupos{id = -1};
                        List<conceptosfacturacion> conceptosGenerados = new List<conceptosfacturacion>();
                        foreach (var item in conceptos)
                        {
                            if (item.idgrupo == -1)
                            {
                                // The principal group is queried once, for the first item whose
                                // idgrupo is -1, and reused for every later item with -1. If no
                                // principal group exists, grupo becomes null and reading grupo.id
                                // throws, which leads to the empty-list result.
                                if (grupo.id == -1)
                                {
                                    grupo = context.liquida_grupos.Where(gr => gr.CD_CONSORCIO == item.idconsorcio && gr.principal == true).FirstOrDefault();
                                }
                                item.idgrupo = grupo.id;
                            }
                            conceptosGenerados.Add(item);
                            context.conceptosfacturacion.Add(item);
                            // Saving each item on its own gives item.id its generated value before
                            // the unit rows below reference it.
                            context.SaveChanges();
                            // Creates one 0% row per unit of the item's consorcio, the same as a
                            // single insert through GuardarConceptoFacturacion.
                            foreach (var unidad in context.unidades.Where(u => u.CD_CONSORCIO == item.idconsorcio))
                            {
                                var pcgu = new liquida_grupo_unidades
                                {
                                    CD_CONSORCIO = item.idconsorcio,
                                    ID_CONCEPTO = item.id,
                                    ID_UNIDAD = unidad.ID_UNIDAD,
                                    PC_GRUPO = 0
                                };
                                context.liquida_grupo_unidades.Add(pcgu);
                            }
                            context.SaveChanges();
                            
                        }
                        // The per-item saves have already written everything, so this call finds
                        // nothing pending. With an empty input list it simply commits an empty
                        // transaction.
                        context.SaveChanges();
                        trans.Commit();
                        return conceptosGenerados;
                    }
                    catch
                    {
                        // On failure nothing is committed. The caller receives the same empty list
                        // that an empty input would produce.
                        return new List<conceptosfacturacion>();
                    }

                }
            }
        }

        /// <summary>
        /// Carga los conceptos de facturación para el consorcio dado
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="idConsorcio"></param>
        /// <returns></returns>
        public IList<conceptosfacturacion> CargarConceptosFacturacionConsorcio(string schema, int idConsorcio)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Includes annulled concepts; no filter is applied beyond the consorcio.
                return context.conceptosfacturacion.Where(c => c.idconsorcio == idConsorcio).ToList();
            }
        }

        /// <summary>
        /// Carga los conceptos de facturación cuya modalidad es distribuido
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="idConsorcio"></param>
        /// <returns></returns>
        public IList<conceptosfacturacion> CargarConceptosFacturacionParaPorcentajes(string schema, int idConsorcio)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // The condition anulado != true keeps rows whose anulado is false or null. Only
                // modalidad 0 is returned.
                return context.conceptosfacturacion.Where(c => c.idconsorcio == idConsorcio && c.modalidad == 0 && c.anulado != true).ToList();
            }
        }

        /// <summary>
        /// Carga los porcentajes de los conceptos de facturación de un consorcio
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="idConsorcio"></param>
        /// <returns></returns>
        public IList<liquida_grupo_unidades> CargarPorcentajesConceptos(string schema, int idConsorcio)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Returns every percentage row of the consorcio, across all concepts and units,
                // unordered.
                return context.liquida_grupo_unidades.Where(l => l.CD_CONSORCIO == idConsorcio).ToList();
            }
        }

        /// <summary>
        /// Carga todos los conceptos del consorcio, así como también los genéricos si eso está especificado
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="idConsorcio"></param>
        /// <returns></returns>
        public IList<conceptosfacturacion> CargarConceptosFacturacionParaConsulta(string schema, int idConsorcio, bool incluirGenericos)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // The flag adds generic concepts stored with idconsorcio -1. For example,
                // idConsorcio 5 with incluirGenericos true returns the rows of 5 and of -1, sorted
                // by id.
                return context.conceptosfacturacion.Where(c =>
                    (c.idconsorcio == idConsorcio || (incluirGenericos ? c.idconsorcio == -1 : false))).OrderBy(c => c.id).ToList();
            }
        }

        public async Task<IList<IDictionary<string, object>>> CargarPorcentajesConceptosConsorcioReporte(string schema, int idConsorcio)
        {
            var datos = await CargarPorcentajesConceptosConsorcio(schema, idConsorcio);
            // Returns only the "liquida_grupos_rc" entry of the loaded data, or null when the data
            // is null or lacks that key.
            return datos != null && datos.ContainsKey("liquida_grupos_rc") ? datos["liquida_grupos_rc"] : null;
        }

        /// <summary>
        /// Guarda los porcentajes cargados en la pantalla del portal
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="porcentajes"></param>
        /// <returns></returns>
        public bool GuardarPorcentajesConceptos(string schema, IList<liquida_grupo_unidades> porcentajes)
        {
            try
            {
                using (var context = Modelo.ObtenerContexto(schema))
                {
                    // The consorcio is taken from the first item. An empty list throws here and
                    // ends in false. Rows of any other consorcio are never loaded, so items from
                    // one would not be found below.
                    var idConsorcio = porcentajes[0].CD_CONSORCIO;
                    var pcgus = context.liquida_grupo_unidades.Where(l => l.CD_CONSORCIO == idConsorcio).ToList();
                    foreach (var porc in porcentajes)
                    {
                        // Each item is matched to a loaded row by id and all its scalar values are
                        // copied. An unknown id gives null, Entry throws, and SaveChanges is never
                        // reached.
                        context.Entry(pcgus.SingleOrDefault(p => p.id == porc.id)).CurrentValues.SetValues(porc);
                    }
                    // One save covers all items, so a failure on any item before this point leaves
                    // every row unchanged.
                    context.SaveChanges();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Guarda los porcentajes cargados en la pantalla del portal en formato nuevo (UT 610)
        /// </summary>
        public bool GuardarPorcentajesConceptosNuevo(string schema, int idConsorcio, List<Dictionary<string, object>> porcentajes)
        {
            try
            {
                using (var context = Modelo.ObtenerContexto(schema))
                {
                    //idconceptos
                    var pcgus = context.liquida_grupo_unidades.Where(l => l.CD_CONSORCIO == idConsorcio).ToList();
                    // Each dictionary is one unit: an "id_unidad" key plus "concepto_<id>" keys
                    // holding percentages. For example, {"id_unidad": "U1", "concepto_12": 25.5}
                    // sets PC_GRUPO to 25.5 on the row for unit U1 and concept 12. Keys not
                    // starting with "concepto_" are ignored.
                    foreach (var pgu in porcentajes)
                    {
                        //obtener id_unidad
                        //obtener pares concepto y pc
                        foreach (var conceptoPorcentaje in pgu.Where(p => p.Key.StartsWith("concepto_")).Select(p => new { id = Convert.ToInt32(p.Key.Split('_')[1]), pc = Convert.ToDecimal(p.Value) }).ToList())
                        {
                            // The value must already be a string; any other type makes the cast
                            // throw, and the method returns false with nothing saved.
                            var idUnidad = (string)pgu["id_unidad"];
                            var idConcepto = conceptoPorcentaje.id;
                            var g = pcgus.SingleOrDefault(l => l.ID_UNIDAD == idUnidad && l.ID_CONCEPTO == idConcepto);
                            // A unit/concept pair with no existing row is skipped without error;
                            // no row is created for it.
                            if (g != null)
                            {
                                g.PC_GRUPO = conceptoPorcentaje.pc;
                            }
                        }
                    }
                    // All matched rows are written in one save at the end. An exception anywhere
                    // earlier, such as a non-numeric key suffix or value, leaves the data
                    // untouched.
                    context.SaveChanges();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }



        public IList<IDictionary<string, object>> CargarConceptosFacturacionListadoConsorcio(string schema, int idConsorcio)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Concepts and groups are read in two queries and joined in memory by idgrupo.
                var conceptos = context.conceptosfacturacion.Where(c => c.idconsorcio == idConsorcio).ToList();
                var grupos = context.liquida_grupos.Where(g => g.CD_CONSORCIO == idConsorcio).ToList();

                var conceptosCompletos = new List<IDictionary<string, object>>();
                foreach (var concepto in conceptos)
                {
                    var conceptoCompleto = new Dictionary<string, object>();
                    conceptoCompleto["anulado"] = concepto.anulado;
                    conceptoCompleto["codigo"] = concepto.codigo;
                    conceptoCompleto["nombre"] = concepto.nombre;
                    conceptoCompleto["descripcion"] = concepto.descripcion;
                    conceptoCompleto["id"] = concepto.id;
                    conceptoCompleto["modalidad"] = concepto.modalidad;
                    conceptoCompleto["idconsorcio"] = concepto.idconsorcio;
                    conceptoCompleto["idgrupo"] = concepto.idgrupo;
                    conceptoCompleto["orden"] = concepto.orden;
                    conceptoCompleto["ordencalculo"] = concepto.ordencalculo;
                    conceptoCompleto["redondeo"] = concepto.redondeo;
                    var grupo = grupos.FirstOrDefault(g => g.id == concepto.idgrupo);
                    // The group name is an empty string when idgrupo matches no group of this
                    // consorcio.
                    conceptoCompleto["nombre_grupo"] = grupo != null ? grupo.DS_LIQUIDA_GRUPO : "";
                    conceptosCompletos.Add(conceptoCompleto);
                }
                return conceptosCompletos;
            }
        }

        public IList<ListaConceptos> ListadoConceptos(string schema, int idAdministracion, int tipo, int idConsorcio,
            int idProveedor, int origen)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Only the first scale marked Vigente is used for amounts. It may be null, which
                // the null-conditional chain below handles.
                var escala = context.escalas_salariales.FirstOrDefault(e => e.Vigente == true);
                // Each filter with a negative argument is switched off. Otherwise it matches rows
                // with that value or with -1, which marks a generic row. For example, tipo 2 keeps
                // tipo 2 and tipo -1 rows, while tipo -1 keeps all. id_administracion is always
                // filtered this way.
                var result = context.conceptos_salariales.OrderBy(concepto => concepto.nombre)
                    .Where(concepto =>
                                (concepto.id_administracion == idAdministracion || concepto.id_administracion == -1) &&
                                (idConsorcio >= 0
                                    ? concepto.id_consorcio == idConsorcio || concepto.id_consorcio == -1
                                    : true) &&
                                (tipo >= 0 ? concepto.tipo == tipo || concepto.tipo == -1 : true) &&
                                (origen >= 0 ? concepto.origen == origen || concepto.origen == -1 : true) &&
                                (idProveedor >= 0
                                    ? concepto.id_proveedor == idProveedor || concepto.id_proveedor == -1
                                    : true)
                                    ).Select(concepto => new ListaConceptos
                                    {
                                        ID = concepto.id,
                                        Nombre = concepto.nombre,
                                        Tipo = concepto.tipo,
                                        NombreConvenio = concepto.convenios.numero,
                                        NombreSindicato = concepto.convenios.sindicatos.nombre,
                                        MontoBase = concepto.monto_base,
                                        Origen = concepto.origenes.nombre,
                                        Activo = concepto.activo,
                                        Uso = concepto.uso,
                                        IdAdministracion = concepto.id_administracion,
                                        Data = concepto.Data
                                    }).ToList();

                foreach (var concepto in result)
                {
                    // The amount from the current scale's entry for this concept replaces the
                    // stored base amount.
                    var c = escala?.ExtraData?.Conceptos?.FirstOrDefault(ce => ce.Id == concepto.ID);
                    if (c == null)
                    {
                        // When the scale has no entry for the concept, or there is no current
                        // scale, the concept keeps its own base amount.
                        c = new Tipos.ConceptoSalarialEnEscala();
                        c.Monto = concepto.MontoBase;
                    }
                    concepto.MontoBase = c.Monto;
                }
                return result;
            }
        }

        public IList<conceptos_salariales> ListadoConceptosCompletos(string schema, int idAdministracion,
            int tipo, int idConsorcio, int idProveedor, int origen)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                return context
                    .conceptos_salariales.OrderBy(concepto => concepto.nombre)
                    .Where(concepto =>
                        (concepto.id_administracion == idAdministracion || concepto.id_administracion == -1) &&
                        (idConsorcio >= 0
                            ? concepto.id_consorcio == idConsorcio || concepto.id_consorcio == -1
                            : true) &&
                        (tipo >= 0 ? concepto.tipo == tipo || concepto.tipo == -1 : true) &&
                        (origen >= 0 ? concepto.origen == origen || concepto.origen == -1 : true) &&
                        (idProveedor >= 0
                            ? concepto.id_proveedor == idProveedor || concepto.id_proveedor == -1
                            : true)).ToList();
            }
        }

        public int GuardarConcepto(
            string schema,
            int id,
            string nombre,
            short origen,
            short tipo,
            short caracter,
            decimal montoBase,
            int idFormula,
            int idConvenio,
            short uso,
            int idAdministracion,
            int idProveedor,
            int idConsorcio,
            string contenidoFormula,
            decimal montoFormula,
            bool activo,
            bool aplican_deducciones,
            bool aplica_horas_extra,
            bool aplica_sac,
            bool aplica_vacaciones,
            bool descuento_por_licencia,
            bool sueldo_basico,
            string Data
            )
        {
            // The culture is switched to invariant on the calling thread and is not restored
            // before the method returns.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            using (var context = Modelo.ObtenerContexto(schema))
            {
                conceptos_salariales concepto;
                // An id of -1 creates a new concept; any other id must already exist.
                if (id == -1)
                {
                    concepto = conceptos_salariales.Createconceptos_salariales(id, nombre, origen, tipo, caracter,
                        montoBase, idFormula, idConvenio, uso, idAdministracion, idConsorcio, idProveedor, activo, aplican_deducciones, aplica_horas_extra, aplica_sac, aplica_vacaciones, false, sueldo_basico, descuento_por_licencia, Data);
                    concepto.convenios = context.convenios.FirstOrDefault(c => c.id == idConvenio);

                    concepto.origenes = context.origenes.FirstOrDefault(c => c.id == origen);

                    // An idFormula of -1 creates a new formula. Its text is contenidoFormula, or
                    // "monto_base" when that is empty.
                    if (idFormula == -1)
                    {
                        concepto.formulas = new formulas
                        {
                            id = -1,
                            formula = !string.IsNullOrEmpty(contenidoFormula)
                                ? contenidoFormula
                                : "monto_base", monto = montoFormula
                        };

                        // The new formula is added to the context, so it is saved together with
                        // the concept.
                        context.formulas.Add(concepto.formulas);
                    }
                    else
                    {
                        concepto.formulas = context.formulas.FirstOrDefault(c => c.id == idFormula);
                    }
                    context.conceptos_salariales.Add(concepto);
                }
                else
                {
                    // First throws when no concept has this id, so an unknown id fails instead of
                    // creating a row.
                    concepto = context.conceptos_salariales.First(c => c.id == id);

                    concepto.convenios = context.convenios.FirstOrDefault(c => c.id == idConvenio);

                    // On update the formula is only looked up by the given id; no formula is
                    // created here, even for -1.
                    concepto.formulas = context.formulas.FirstOrDefault(c => c.id == idFormula);

                    concepto.monto_base = montoBase;
                    concepto.nombre = nombre;

                    concepto.origenes = context.origenes.FirstOrDefault(c => c.id == origen);

                    concepto.tipo = tipo;
                    concepto.uso = uso;

                    // Neither caracter, id_administracion nor the formula's own text and amount
                    // are changed on update.
                    concepto.id_consorcio = idConsorcio;
                    concepto.id_proveedor = idProveedor;
                    concepto.activo = activo;
                    concepto.aplica_horas_extra = aplica_horas_extra;
                    concepto.aplica_sac = aplica_sac;
                    concepto.aplica_vacaciones = aplica_vacaciones;
                    concepto.aplican_deducciones = aplican_deducciones;
                    concepto.descuento_por_licencia = descuento_por_licencia;
                    concepto.sueldo_basico = sueldo_basico;
                    concepto.Data = Data;
                }

                context.SaveChanges();

                // After SaveChanges, a newly created concept carries its generated id, which
                // becomes the return value.
                return concepto.id;
            }
        }


        public conceptos_salariales CargarConcepto(string schema, int idConcepto)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // With proxies and lazy loading turned off, only the three included navigations
                // are loaded, and the returned object is a plain instance rather than a proxy.
                context.Configuration.ProxyCreationEnabled = false;
                context.Configuration.LazyLoadingEnabled = false;
                var concepto =
                    context.conceptos_salariales.Include("convenios")
                        .Include("formulas")
                        .Include("origenes")
                        .FirstOrDefault(c => c.id == idConcepto);

                if (concepto != null)
                {
                    // Clears the back-collections of the related entities so the returned graph
                    // has no path from them back to lists of concepts.
                    if (concepto.convenios?.conceptos_salariales != null)
                        concepto.convenios.conceptos_salariales = null;
                    if (concepto.formulas?.conceptos_salariales != null)
                        concepto.formulas.conceptos_salariales = null;
                    if (concepto.origenes?.conceptos_salariales != null)
                        concepto.origenes.conceptos_salariales = null;
                }

                // Returns null when no concept has the given id.
                return concepto;
            }
        }
    }
}
