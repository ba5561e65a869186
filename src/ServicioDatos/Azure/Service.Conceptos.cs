/*
 * Data-access operations of the service for salary concepts, salary scales and bank-account
 * reconciliations, each run against the database schema passed by the caller. Every method opens
 * its own context with Modelo.ObtenerContexto and disposes it before returning, so results are
 * materialized inside the using block. The concept loaders can overlay a concept's amount and name
 * with the entry of the same id in a salary scale's ExtraData.Conceptos. The save methods clear
 * navigation properties before attaching entities. ListadoConciliaciones computes running
 * balances, and ListadoConciliacionesSinSaldos reuses it.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using ModeloDatos;
using System.Data.Entity;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Extensions;
using System.Transactions;
using Newtonsoft.Json;
using NLog;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.DataContracts;
using ServicioDatos.Azure.Code;
using ModeloDatos.Tipos;
using System.Collections;
using Tipos;
using Npgsql;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        /// <summary>
        /// Returns active concepts for a liquidation. For administration, consortium and provider,
        /// a concept matches on the given id or on -1, which acts as a wildcard. For example,
        /// idConsorcio 5 keeps concepts with id_consorcio 5 or -1.
        /// </summary>
        public IList<TConceptoParaLiquidacion> ConceptosParaLiquidacion(string schema, int idAdministracion, int idConsorcio, int idProveedor, int idEscala)
        {
            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                // A positive idEscala selects that scale; zero or negative selects the scale
                // flagged Vigente. If neither exists, escalaActual is null and the amounts come
                // only from monto_base.
                var escalaActual = context.escalas_salariales.FirstOrDefault(e => idEscala > 0 ? e.Id == idEscala : e.Vigente == true);
                List<TConceptoParaLiquidacion> conceptos = (from concepto in context.conceptos_salariales
                                                            where concepto.activo == true && (concepto.id_administracion == idAdministracion || concepto.id_administracion == -1) && (concepto.id_consorcio == idConsorcio || concepto.id_consorcio == -1) && (concepto.id_proveedor == idProveedor || concepto.id_proveedor == -1)
                                                            select new TConceptoParaLiquidacion
                                                            {
                                                                // Remunerativo is true only for caracter 1. Suma is
                                                                // true for tipo 1, 2 or 4, so tipo 3 or any other
                                                                // value counts as a deduction. Utilizado always
                                                                // starts false.
                                                                Id = concepto.id,
                                                                IdAdministracion = concepto.id_administracion,
                                                                Multiple = concepto.multiple,
                                                                Nombre = concepto.nombre,
                                                                Utilizado = false,
                                                                Origen = concepto.origen,
                                                                Remunerativo = concepto.caracter == 1,
                                                                Suma = concepto.tipo == 1 || concepto.tipo == 2 || concepto.tipo == 4,
                                                                Monto = concepto.monto_base,
                                                                AplicaVacaciones = concepto.aplica_vacaciones
                                                            }).ToList();

                if (escalaActual != null)
                {
                    foreach (var concepto in conceptos)
                    {
                        // The null-conditional chain leaves the concept untouched when the scale
                        // has no ExtraData, no Conceptos list, or no entry with this concept id.
                        var conceptoEscala = escalaActual.ExtraData?.Conceptos?.FirstOrDefault(c => c.Id == concepto.Id);
                        if (conceptoEscala != null)
                        {
                            concepto.Monto = conceptoEscala.Monto;
                            concepto.Nombre = conceptoEscala.Nombre;
                        }
                    }
                }

                return conceptos;
            }
        }

        public IList<origenes> CargarOrigenes(string schema)
        {
            List<origenes> orgs;
            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                // ToList runs the query before the context is disposed, so the returned list does
                // not depend on the context.
                orgs = context.origenes.ToList();
            }

            return orgs;
        }

        /// <summary>
        /// Inserts or updates a concept together with its attached formula. Failures are not
        /// thrown: they are sent to Application Insights and returned as a message string.
        /// </summary>
        public string GuardarConceptoDirecto(string schema, conceptos_salariales concepto)
        {
            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                try
                {
                    // edita concepto
                    int convenioId = concepto.id_convenio;
                    // The foreign-key ids and origin are copied out before the navigation
                    // properties are nulled and written back afterwards. This way only the scalar
                    // keys link the concept to its convenio, formula and origin, and attaching
                    // does not pull those related graphs into the context.
                    int formulaId = concepto.id_formula;
                    var formula = concepto.formulas;
                    // Clearing the formula's back-reference to its concepts keeps the formula
                    // attach from bringing other concepts along. concepto.formulas must not be
                    // null, or this line throws and the method returns the error message.
                    formula.conceptos_salariales = null;
                    int origen = concepto.origen;
                    concepto.convenios = null;
                    concepto.formulas = null;
                    concepto.origenes = null;
                    concepto.origen = origen;
                    concepto.id_convenio = convenioId;
                    concepto.id_formula = formulaId;

                    // An id of -1 marks a new concept. Add puts it in the Added state, so the
                    // check below takes the add branch. Any other id is attached and marked
                    // modified instead.
                    if (concepto.id == -1) context.conceptos_salariales.Add(concepto);
                    if (context.Entry(concepto).State == EntityState.Added)
                    {
                        context.conceptos_salariales.Add(concepto);
                    }
                    else
                    {
                        context.conceptos_salariales.AttachAsModified(concepto);
                    }

                    //Guardo la fórmula
                    context.formulas.AttachAsModified(formula);

                    // The formula is always attached as modified, even for a new concept, so its
                    // row is expected to exist already.
                    context.SaveChanges();
                    return "Concepto guardado correctamente.";
                }
                catch (Exception e)
                {
                    new TelemetryClient().TrackException(e);
                    return "Hubo un error al guardar " + e.Message;
                }
            }
        }

        /// <summary>
        /// Bulk update of AFIP data. Input lines are separated by CRLF or LF, and empty lines are
        /// dropped. Fields are split on '|': field 0 is the concept id, field 2 the AFIP id, and
        /// fields 6 to 20 are flags that are true only when equal to "1". Each line needs at least
        /// 21 fields.
        /// </summary>
        public string AltaMasivaDataConceptosAfip(string schema, int idAdministracion, string listaConceptos)
        {
            var data = listaConceptos.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Concepts are loaded through ListadoConceptosCompletos with -1 filters before this
            // context opens. The loop then attaches those entities to this context as modified.
            var conceptos = ListadoConceptosCompletos(schema, idAdministracion, -1, -1, -1, -1);
            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                // Declared outside the loop so that the error message names the concept id of the
                // line that failed.
                string idConcepto = "";
                // edita concepto
                try
                {
                    foreach (var line in data)
                    {
                        string[] valores = line.Split('|');
                        idConcepto = valores[0];
                        var ed = new ExtraDataConceptosSalariales
                        {
                            AporteSipa = valores[6] == "1",
                            ContribucionSipa = valores[7] == "1",
                            AporteINSSJyP = valores[8] == "1",
                            ContribucionINSSJyP = valores[9] == "1",
                            AporteObraS = valores[10] == "1",
                            ContribucionObraS = valores[11] == "1",
                            AporteFSR = valores[12] == "1",
                            ContribucionFSR = valores[13] == "1",
                            AporteRENATEA = valores[14] == "1",
                            ContribucionRENATEA = valores[15] == "1",
                            ContribucionAsignacionesFamiliares = valores[16] == "1",
                            ContribucionFondoNEmpleo = valores[17] == "1",
                            ContribucionLeyRiesgos = valores[18] == "1",
                            AporteRegimenDiferencial = valores[19] == "1",
                            AporteRegimenEspecial = valores[20] == "1",
                            IdAfip = int.Parse(valores[2])
                        };

                        // Lines whose id matches no loaded concept are skipped without notice.
                        var concepto = conceptos.Where(c => c.id == int.Parse(idConcepto)).FirstOrDefault();
                        if (concepto != null)
                        {
                            // Data is replaced with a freshly serialized object, so any earlier
                            // content of Data for that concept is discarded.
                            concepto.Data = JsonConvert.SerializeObject(ed);
                            context.conceptos_salariales.AttachAsModified(concepto);
                        }
                    }
                }
                catch (Exception e)
                {
                    new TelemetryClient().TrackException(e);
                    return "Hubo un error al guardar el concepto: " + idConcepto + "error" + e.Message;
                }

                // SaveChanges sits outside the try. A parsing error returns before anything is
                // saved, so no line of the batch is persisted. An exception thrown by SaveChanges
                // itself is not caught here.
                context.SaveChanges();
                return "Conceptos guardados correctamente.";
            }
        }

        /// <summary>
        /// Returns the concepts used in a liquidation's detail rows, each concept once, with its
        /// formula loaded.
        /// </summary>
        public IList<conceptos_salariales> CargarConceptosEnLiquidacion(string schema, int idLiquidacion)
        {
            int[] ids;
            liquidacion liqui;
            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                //Traigo todos los conceptos de la liquidación
                ids = context.liquidacion_detalle
                          .Where(d => d.id_liquidacion == idLiquidacion)
                          .Select(d => d.id_concepto).Distinct().ToArray();

                var conceptos = context.conceptos_salariales.Include("formulas").Where(c => ids.Contains(c.id)).ToList();

                liqui = context.liquidacion.FirstOrDefault(l => l.id == idLiquidacion);
                escalas_salariales escalaPorLiquidacion = null;
                // The scale overlay applies only when the liquidation's ExtraData carries an
                // IdEscala greater than 0. Unlike ConceptosParaLiquidacion, there is no fallback
                // to the Vigente scale.
                if (liqui.ExtraData?.IdEscala > 0)
                {
                    escalaPorLiquidacion = context.escalas_salariales.FirstOrDefault(e => e.Id == liqui.ExtraData.IdEscala);
                }

                //Desreferencio
                foreach (var concepto in conceptos)
                {
                    // Clearing the formula's list of concepts removes the cycle from formula back
                    // to concepts in the returned objects.
                    if (concepto?.formulas?.conceptos_salariales != null)
                        concepto.formulas.conceptos_salariales = null;

                    if (escalaPorLiquidacion != null)
                    {
                        var conceptoEscala = escalaPorLiquidacion.ExtraData?.Conceptos?.FirstOrDefault(c => c.Id == concepto.id);
                        if (conceptoEscala != null)
                        {
                            // Monto.Value throws InvalidOperationException when the matching scale
                            // entry has no amount. The overlay changes only the in-memory
                            // entities, because SaveChanges is never called here.
                            concepto.monto_base = conceptoEscala.Monto.Value;
                            concepto.nombre = conceptoEscala.Nombre;
                        }
                    }
                }

                return conceptos;
            }
        }

        /// <summary>
        /// Same load as CargarConceptosEnLiquidacion, but the caller supplies the concept ids and
        /// no scale overlay is applied. An empty ids array yields an empty list.
        /// </summary>
        public IList<conceptos_salariales> CargarConceptosEnLiquidacionCalculo(string schema, int[] ids)
        {
            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                var conceptos = context.conceptos_salariales.Include("formulas").Where(c => ids.Contains(c.id)).ToList();
                //Desreferencio
                foreach (var concepto in conceptos)
                {
                    if (concepto?.formulas?.conceptos_salariales != null)
                        concepto.formulas.conceptos_salariales = null;
                }
                return conceptos;
            }
        }

        /// <summary>
        /// Updates monto_base and the AFIP id of one concept. Data is deserialized, only IdAfip is
        /// changed, and it is serialized again, so the other ExtraData flags are kept. Returns
        /// false without saving when the id does not exist.
        /// </summary>
        public bool ActualizarConceptoPorLinea(string schema, int id, decimal monto, int idAfip )
        {
            // edita concepto
            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                var concepto = context.conceptos_salariales.FirstOrDefault(c => c.id == id);
                if (concepto != null)
                {
                    concepto.monto_base = monto;
                    var ed = JsonConvert.DeserializeObject<ExtraDataConceptosSalariales>(concepto.Data);
                    ed.IdAfip = idAfip;
                    concepto.Data = JsonConvert.SerializeObject(ed);
                    context.SaveChanges();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Loads a scale as a DTO. An idEscala of zero or less selects the Vigente scale. A scale
        /// whose ExtraData.Conceptos is null yields an empty Conceptos list rather than null.
        /// </summary>
        public Tipos.Tipos.EscalaSalarialDTO CargarEscala(string esquema, int idEscala)
        {
            using (var context = Modelo.ObtenerContexto(esquema))
            {
                if(idEscala <= 0)
                {
                    var escalaVigente = context.escalas_salariales.FirstOrDefault(e => e.Vigente == true);
                    return new Tipos.Tipos.EscalaSalarialDTO
                    {
                        Id = escalaVigente.Id,
                        Nombre = escalaVigente.Nombre,
                        Conceptos = escalaVigente.ExtraData.Conceptos != null ? escalaVigente.ExtraData.Conceptos.Select(c =>
                        new Tipos.Tipos.ConceptoSalarialDTO
                        {
                            Id = c.Id,
                            Monto = c.Monto,
                            Nombre = c.Nombre
                        }).ToList() : new List<Tipos.Tipos.ConceptoSalarialDTO>()
                    };
                }
                var escala = context.escalas_salariales.FirstOrDefault(e => e.Id == idEscala);
                return new Tipos.Tipos.EscalaSalarialDTO
                {
                    Id = escala.Id,
                    Nombre = escala.Nombre,
                    Conceptos = escala.ExtraData.Conceptos != null ? escala.ExtraData.Conceptos.Select(c =>
                        new Tipos.Tipos.ConceptoSalarialDTO
                        {
                            Id = c.Id,
                            Monto = c.Monto,
                            Nombre = c.Nombre
                        }).ToList() : new List<Tipos.Tipos.ConceptoSalarialDTO>()
                };
            }
        }


        /// <summary>
        /// Only active scales are returned. ToList runs before Select, so the combo items are built
        /// in memory.
        /// </summary>
        public IList<ComboItemVigente> EscalasCombo(string schema)
        {
            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                return context.escalas_salariales.Where(e => e.Activa).ToList().Select(e => new ComboItemVigente { ID = e.Id, Nombre = e.Nombre, Activo = e.Activa, Vigente = e.Vigente }).ToList();
            }
        }

        /// <summary>
        /// Same selection and mapping as CargarEscala: an id of zero or less falls back to the
        /// Vigente scale, and a missing Conceptos list becomes empty.
        /// </summary>
        public Tipos.Tipos.EscalaSalarialDTO CargarEscalaOVigente(string schema, int idEscala)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                if (idEscala <= 0)
                {
                    var escalaVigente = context.escalas_salariales.FirstOrDefault(e => e.Vigente == true);
                    return new Tipos.Tipos.EscalaSalarialDTO
                    {
                        Id = escalaVigente.Id,
                        Nombre = escalaVigente.Nombre,
                        Conceptos = escalaVigente.ExtraData.Conceptos != null ? escalaVigente.ExtraData.Conceptos.Select(c =>
                        new Tipos.Tipos.ConceptoSalarialDTO
                        {
                            Id = c.Id,
                            Monto = c.Monto,
                            Nombre = c.Nombre
                        }).ToList() : new List<Tipos.Tipos.ConceptoSalarialDTO>()
                    };
                }
                var escala = context.escalas_salariales.FirstOrDefault(e => e.Id == idEscala);
                return new Tipos.Tipos.EscalaSalarialDTO
                {
                    Id = escala.Id,
                    Nombre = escala.Nombre,
                    Conceptos = escala.ExtraData.Conceptos != null ? escala.ExtraData.Conceptos.Select(c =>
                        new Tipos.Tipos.ConceptoSalarialDTO
                        {
                            Id = c.Id,
                            Monto = c.Monto,
                            Nombre = c.Nombre
                        }).ToList() : new List<Tipos.Tipos.ConceptoSalarialDTO>()
                };
            }
        }

        /// <summary>
        /// Lists the account's movements between the two periods, with running balances and
        /// reconciled totals.
        /// </summary>
        public TConciliacionesConSaldos ListadoConciliaciones(string schema, int cuenta, string periodoDesde, string periodoHasta, bool? estado)
        {
            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                // The opening balance and the opening reconciled balance both come from database
                // scalar functions evaluated at periodoDesde.
                decimal saldoAnterior = Modelo.EjecutarFuncionEscalar<decimal>(context, "SaldoAnteriorCuenta", new Dictionary<string, object>() { { "cuenta", cuenta }, { "periodo_desde", periodoDesde } });
                decimal saldoConciliadoAnterior = Modelo.EjecutarFuncionEscalar<decimal>(context, "SaldoConciliadoCuenta", new Dictionary<string, object>() { { "cuenta", cuenta }, { "periodo_desde", periodoDesde } });
                // estado is passed as null so the full list is always fetched. The requested
                // filter is applied only after the balances are computed. Rows are ordered by Id,
                // which sets the order in which the running balance accumulates.
                var listado = Modelo.EjecutarFuncion<TConciliaciones>(context, "listado_conciliaciones", new Dictionary<string, object> { { "cuenta", cuenta }, { "periodo_desde", periodoDesde }, { "periodo_hasta", periodoHasta }, { "estado", null } })
                                  .OrderBy(r => r.Id)
                                  .ToList();

                decimal saldoActual = saldoAnterior;
                decimal saldoConciliadoActual = saldoConciliadoAnterior;
                foreach (var item in listado)
                {
                    // Example: with saldoAnterior 100, a row with Ingreso 50 and Egreso 20 gets
                    // Saldo 130; a following row with Egreso 40 gets 90. SaldoConciliadoFinal adds
                    // only the rows marked Conciliado.
                    saldoActual += item.Ingreso - item.Egreso;
                    item.Saldo = saldoActual;
                    if (item.Conciliado)
                        saldoConciliadoActual += item.Ingreso - item.Egreso;
                }

                // Filtering after the loop means each row's Saldo still counts the movements that
                // were filtered out.
                var listadoFiltrado = estado == null ? listado : listado.Where(c => c.Conciliado == estado).ToList();

                return new TConciliacionesConSaldos
                {
                    Conciliaciones = listadoFiltrado,
                    SaldoAnterior = saldoAnterior,
                    SaldoConciliadoAnterior = saldoConciliadoAnterior,
                    SaldoConciliadoFinal = saldoConciliadoActual

                };
            }
        }

        /// <summary>
        /// Writes the conciliado flag and comment onto the movement-value row matched by movement
        /// id, value id and bank account. All changes go out in a single SaveChanges. Any
        /// exception, including a row that is not found, returns false and saves nothing.
        /// </summary>
        public bool GuardarConciliaciones(string schema, IList<TConciliaciones> conciliaciones, int cuenta)
        {
            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                try
                {
                    foreach (var conciliacion in conciliaciones)
                    {
                        var valorMovimiento = context.caja_movim_valores.FirstOrDefault(c => c.ID_MOVIM == conciliacion.Id && c.ID_VALOR == conciliacion.IdValor && c.CD_BANCO_CUENTA == cuenta);
                        valorMovimiento.conciliado = conciliacion.Conciliado;
                        valorMovimiento.comentario = conciliacion.Comentario;
                    }
                    context.SaveChanges();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs the full balance computation and returns only the rows, dropping the balance
        /// figures.
        /// </summary>
        public IList<TConciliaciones> ListadoConciliacionesSinSaldos(string schema, int cuenta, string periodoDesde, string periodoHasta, bool? estado)
        {
            var listado = ListadoConciliaciones(schema, cuenta, periodoDesde, periodoHasta, estado);
            return listado.Conciliaciones;
        }
   }
}
