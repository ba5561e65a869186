/*
 * Saves print and grid styles for each administration, manages salary formulas and evaluates them,
 * stores work schedules, and records interest charged on unpaid unit vouchers for a consortium's
 * period in progress. Every method opens its own context through Modelo.ObtenerContexto for the
 * given schema and disposes it before returning, so any navigation data must be loaded while that
 * context is open. Formula checking chains three members: VerificarFormula takes the base
 * variables from VariablesFormulas and resolves concept references through FormulasConConcepto.
 * The style and interest saves report their outcome as a string instead of throwing. Several
 * methods replace the current thread's culture and do not restore it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data.Entity.Infrastructure;
using System.Linq.Expressions;
using ModeloDatos;
using ModeloDatos.Tipos;
using System.Globalization;
using System.Threading;
using System.Data.Entity;
using System.Transactions;
using System.Drawing.Imaging;
using System.Drawing;
using ModeloDatos.Util;
using System.Web.Configuration;
using ServicioDatos.Azure.Code;
using ModeloDatos.Ayudantes.Variables;
using Microsoft.ApplicationInsights;
using Npgsql;
using System.ServiceModel.Activation;
using Newtonsoft.Json;
using System.ServiceModel.Web;
using ColorConverter = ModeloDatos.Util.ColorConverter;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        /// <summary>
        /// Updates or inserts the print-style row for idAdministracion: the first matching row is
        /// changed in place, or a new one is built from configImpresion when none exists. Returns
        /// an empty string on success and the full exception text on any failure, including errors
        /// raised by SaveChanges.
        /// </summary>
        public string GuardarEstilosImpresion(string schema, int idAdministracion, ConfiguracionDeImpresion configImpresion)
        {
            // Invariant culture makes number formatting during the save independent of the server
            // locale; the setting stays on the thread after the method returns.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;


            

            using (var biz = Modelo.ObtenerContexto(schema))
            {
                try
                {

                    // Only the first match is touched; if several rows share the administration
                    // id, the others keep their values.
                    var estilos = biz.estilos_impresion.FirstOrDefault(a => a.id_administracion == idAdministracion);

                    if (estilos == null)
                    {
                        // Page and font sizes are narrowed to short in an unchecked context, so a
                        // value above 32767 wraps instead of failing; for example, 40000 becomes
                        // -25536.
                        estilos = new ModeloDatos.estilos_impresion
                        {
                            id_administracion = idAdministracion,
                            apaisado = configImpresion.Apaisado,
                            tamano_pagina = (short)configImpresion.TamanoPagina,
                            tamano_letra = (short)configImpresion.TamanoLetra,
                            margen_superior = configImpresion.MargenSuperior,
                            margen_inferior = configImpresion.MargenInferior,
                            margen_derecho = configImpresion.MargenDerecho,
                            margen_izquierdo = configImpresion.MargenIzquierdo,
                            usar_membrete = configImpresion.UsarMembrete
                        };

                        biz.estilos_impresion.Add(estilos);
                    }
                    else
                    {
                        estilos.apaisado = configImpresion.Apaisado;
                        estilos.margen_derecho = configImpresion.MargenDerecho;
                        estilos.margen_inferior = configImpresion.MargenInferior;
                        estilos.margen_izquierdo = configImpresion.MargenIzquierdo;
                        estilos.margen_superior = configImpresion.MargenSuperior;
                        estilos.tamano_letra = (short)configImpresion.TamanoLetra;
                        estilos.tamano_pagina = (short)configImpresion.TamanoPagina;
                        estilos.usar_membrete = configImpresion.UsarMembrete;
                    }

                    // One SaveChanges writes either the insert or the update, and nothing is
                    // stored if it throws.
                    biz.SaveChanges();
                }
                catch (System.Exception ex)
                {
                    return ex.ToString();
                }

                return "";
            }
        }

        /// <summary>
        /// Follows the same pattern as GuardarEstilosImpresion, but for grid styles. A missing row
        /// is created with only the administration id, and then both new and existing rows receive
        /// the same full set of assignments. Here the try also wraps context creation, so a failure
        /// to open the context is returned as text too.
        /// </summary>
        public string GuardarEstilosGrilla(string schema, int idAdministracion, EstilosGrilla estilosGrilla)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            try
            {
                using (var modelo = Modelo.ObtenerContexto(schema))
                {
                    var estilos = modelo.estilos_grillas.FirstOrDefault(a => a.id_administracion == idAdministracion);

                    if (estilos == null)
                    {
                        // The entity is added before its fields are filled; because the context
                        // tracks it, the assignments below are still saved.
                        estilos = new ModeloDatos.estilos_grillas { id_administracion = idAdministracion };
                        modelo.estilos_grillas.Add(estilos);
                    }
                    estilos.ajustar_en_pagina = estilosGrilla.AjustarEnPagina;
                    estilos.alternar_colores = estilosGrilla.AlternarColores;
                    estilos.alto_pagina = estilosGrilla.AltoPagina;
                    estilos.ancho_borde = (short)estilosGrilla.AnchoBorde;
                    estilos.ancho_pagina = estilosGrilla.AnchoPagina;
                    // Each color property is stored as the hex string produced by
                    // ColorConverter.ColorToHexString.
                    estilos.color_borde = ColorConverter.ColorToHexString(estilosGrilla.ColorBorde);
                    estilos.color_fondo = ColorConverter.ColorToHexString(estilosGrilla.ColorFondo);
                    estilos.color_fondo_alternativo = ColorConverter.ColorToHexString(estilosGrilla.ColorFondoAlternativo);
                    estilos.color_fondo_encabezado = ColorConverter.ColorToHexString(estilosGrilla.ColorFondoEncabezado);
                    estilos.color_fuente = ColorConverter.ColorToHexString(estilosGrilla.ColorFuente);
                    estilos.color_fuente_alternativo = ColorConverter.ColorToHexString(estilosGrilla.ColorFuenteAlternativo);
                    estilos.color_fuente_encabezado = ColorConverter.ColorToHexString(estilosGrilla.ColorFuenteEncabezado);
                    estilos.encabezado_italica = estilosGrilla.EncabezadoItalica;
                    estilos.encabezado_negrita = estilosGrilla.EncabezadoNegrita;
                    estilos.fuente = estilosGrilla.Fuente;
                    estilos.fuente_encabezado = estilosGrilla.FuenteEncabezado;
                    estilos.italica = estilosGrilla.Italica;
                    estilos.mostrar_borde = estilosGrilla.Borde;
                    estilos.negrita = estilosGrilla.Negrita;
                    // Font sizes and border width are narrowed to short the same way as in the
                    // print styles, so they wrap when outside its range.
                    estilos.tamanio_fuente = (short)estilosGrilla.TamanioFuente;
                    estilos.tamanio_fuente_encabezado = (short)estilosGrilla.TamanioFuenteEncabezado;

                    modelo.SaveChanges();
                };
            }
            catch (System.Exception ex)
            {
                return ex.ToString();
            }

            return "";
        }

        /// <summary>
        /// Returns every formula ordered by id, with its salary concepts and detail lines eagerly
        /// loaded. ToList fills these collections while the context is still open.
        /// </summary>
        public IList<formulas> ListadoFormulas(string schema)
        {
            using (var biz = Modelo.ObtenerContexto(schema))
            {
                var formulas = biz.formulas.Include("conceptos_salariales").Include("formulas_detalle").OrderBy(f => f.id).ToList();
                // Each child is detached from its parent formula, so the returned graph has no
                // formula-to-child-to-formula cycle.
                foreach (var formula in formulas)
                {
                    // Back-references to the parent formula are cleared, as in CargarFormula.
                    foreach (var c in formula.conceptos_salariales) c.formulas = null;
                    foreach (var fd in formula.formulas_detalle) fd.formulas = null;
                }
                return formulas;
            }
        }

        public formulas CargarFormula(string schema, int id)
        {
            using (var biz = Modelo.ObtenerContexto(schema))
            {
                // First throws InvalidOperationException when no formula has this id, so a missing
                // id surfaces as an exception rather than a null result.
                var formula = biz.formulas.Include("conceptos_salariales").Include("formulas_detalle").First(f => f.id == id);
                if (formula?.conceptos_salariales != null)
                {
                    foreach (var c in formula.conceptos_salariales) c.formulas = null;
                    foreach (var fd in formula.formulas_detalle) fd.formulas = null;
                }
                return formula;
            }
        }

        /// <summary>
        /// Creates a formula when id is -1; otherwise it overwrites the text and amount of the
        /// existing formula. Returns the entity's id as read after SaveChanges. An unknown id makes
        /// First throw, and with no try block, database errors also reach the caller.
        /// </summary>
        public int GuardarFormula(string schema, int id, string formula, decimal monto)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            using (var biz = Modelo.ObtenerContexto(schema))
            {
                formulas formulas;
                // -1 marks a new formula; that same value is copied into the entity's id before
                // the entity is added.
                if (id == -1)
                {
                    formulas = new formulas
                    {
                        id = id,
                        formula = formula,
                        monto = monto
                    };
                    biz.formulas.Add(formulas);
                }
                else
                {
                    formulas = biz.formulas.First(f => f.id == id);
                    formulas.monto = monto;
                    formulas.formula = formula;
                }
                biz.SaveChanges();
                return formulas.id;
            }
        }

        /// <summary>
        /// Projects every salary concept except idConcepto into its name, its id and the amount of
        /// its linked formula, following the formulas navigation in a single query.
        /// VerificarFormula passes -1 here to get every concept whose id is not -1.
        /// </summary>
        public IList<ConceptoConFormula> FormulasConConcepto(string schema, int idConcepto)
        {
            using (var biz = Modelo.ObtenerContexto(schema))
            {
                return biz.conceptos_salariales.Where(concepto => concepto.id != idConcepto).Select(concepto => new ConceptoConFormula()
                {
                    Nombre = concepto.nombre,
                    Valor = concepto.formulas.monto,
                    Id = concepto.id
                }).ToList();
            }
        }

        /// <summary>
        /// Evaluates a formula text with sample variable values and returns the result, or
        /// decimal.MinValue when the parser rejects it. Placeholders are rewritten as parameter
        /// names: the five fixed variables take A to E, and each {concepto_Name} reference gets the
        /// next slot, bound to the formula amount of the concept with that name. Example:
        /// "{monto_base} * 2" becomes "A*2" and, with idConcepto -1, evaluates to 2000.
        /// </summary>
        public decimal VerificarFormula(string schema, string formula, int idConcepto)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            MathFunctions.MathParser parser = new MathFunctions.MathParser();
            // Spaces are removed first so placeholders match exactly. The order of these
            // replacements must stay aligned with the order of the values that VariablesFormulas
            // returns.
            formula = formula.Replace(" ", "").Replace("{monto_base}", "A")
                .Replace("{horas_semana_periodo}", "B")
                .Replace("{horas_extra_semana_periodo}", "C")
                .Replace("{horas_extra_fin_de_semana_periodo}", "D")
                .Replace("{suma_conceptos_remunerativos}", "E");
            int indiceParametro = 0;

            // Parameter slots are assigned by position: the first five values fill A to E, and
            // indiceParametro then points at the next free slot for concept references.
            foreach (VariableFormula variable in VariablesFormulas(schema, idConcepto)) parser.Parameters.Add((MathFunctions.Parameters)indiceParametro++, variable.Valor);
            // Each pass takes the first remaining {...} token and replaces every occurrence of it,
            // so a concept referenced twice shares one slot; it then binds that slot.
            while (formula.Contains("{"))
            {
                // When the closing brace is the last character, the substring runs to the end,
                // which yields the same token.
                string variable = formula.IndexOf("}") + 1 < formula.Length ? formula.Substring(formula.IndexOf("{"), formula.IndexOf("}") - formula.IndexOf("{") + 1) : formula.Substring(formula.IndexOf("{"));
                formula = formula.Replace(variable, ((MathFunctions.Parameters)indiceParametro).ToString());
                variable = variable.Replace("{concepto_", "").Replace("}", "");
                // Concepts are looked up by exact name among all concepts. If no name matches,
                // First throws, and because this happens outside the try, the exception reaches
                // the caller instead of becoming decimal.MinValue.
                decimal montoConcepto = FormulasConConcepto(schema, -1).Where(va => va.Nombre == variable).Select(va => va.Valor).First();
                parser.Parameters.Add((MathFunctions.Parameters)indiceParametro++, montoConcepto);
            }
            try
            {
                return parser.Calculate(formula);
            }
            catch
            {
                // Any failure while parsing or evaluating is mapped to decimal.MinValue, which
                // serves as the error result.
                return decimal.MinValue;
            }
        }

        /// <summary>
        /// Builds the five base variables, each with a constant value, in the fixed order that
        /// VerificarFormula relies on. When idConcepto is not -1, only monto_base is replaced, with
        /// that concept's monto_base; an id that does not exist makes First throw.
        /// </summary>
        public IList<VariableFormula> VariablesFormulas(string schema, int idConcepto)
        {
            var formulas = new List<VariableFormula>();
            formulas.Add(new VariableFormula()
            {
                Nombre = "monto_base",
                Valor = 1000
            });
            formulas.Add(new VariableFormula()
            {
                Nombre = "horas_semana_periodo",
                Valor = 184
            });
            formulas.Add(new VariableFormula()
            {
                Nombre = "horas_extra_semana_periodo",
                Valor = 20
            });
            formulas.Add(new VariableFormula()
            {
                Nombre = "horas_extra_fin_de_semana_periodo",
                Valor = 8
            });
            formulas.Add(new VariableFormula()
            {
                Nombre = "suma_conceptos_remunerativos",
                Valor = new decimal(1103.16)
            });
            if (idConcepto != -1)
            {
                using (var model = Modelo.ObtenerContexto(schema))
                {
                    formulas[0].Valor = model.conceptos_salariales.First(c => c.id == idConcepto).monto_base;
                }
            }
            return formulas;
        }

        /// <summary>
        /// Sets MontoBruto on each detail and returns the same list instance. Concepts are loaded
        /// with one query per detail, so the list passed to ValoresVariables.ObtenerValor can hold
        /// nulls for unknown ids and repeats for concepts used more than once. The lookup for each
        /// detail skips nulls and takes the first matching concept.
        /// </summary>
        public IList<TLiquidacionDetalle> CalcularValoresEnLiquidacion(string schema, liquidacion liquidacion, IList<TLiquidacionDetalle> detalles)
        {
            IList<conceptos_salariales> conceptosFormula = new List<conceptos_salariales>();
            using (var model = Modelo.ObtenerContexto(schema))
            {
                foreach (var detalle in detalles)
                {
                    conceptos_salariales concepto = model.conceptos_salariales.FirstOrDefault(c => c.id == detalle.IdConcepto);
                    conceptosFormula.Add(concepto);
                }
            }

            // This runs after the context is disposed, so ObtenerValor receives concept entities
            // that are no longer attached to it.
            foreach (var detalle in detalles)
            {
                detalle.MontoBruto = ValoresVariables.ObtenerValor(conceptosFormula.FirstOrDefault(c => c != null && c.id == detalle.IdConcepto), conceptosFormula, null, liquidacion, false);
            }
            return detalles;
        }


        /// <summary>
        /// Returns all schedules of the relation, materialized before the context closes; an
        /// unknown relation id yields an empty list.
        /// </summary>
        public IList<ModeloDatos.horarios> CargarHorariosRelacion(string schema, int idRelacion)
        {
            using (var biz = Modelo.ObtenerContexto(schema))
            {
                return biz.horarios.Where(horario => horario.id_relacion == idRelacion).ToList();
            }
        }

        public int CalcularHorasExtra50(string schema, IList<ModeloDatos.horarios> horarios)
        {
            return 0;
        }

        public int CalcularHorasExtra100(string schema, IList<ModeloDatos.horarios> horarios)
        {
            return 0;
        }

        /// <summary>
        /// Updates the stored schedule with the same id by copying the incoming values onto the
        /// tracked entity, or inserts the incoming object when no row has that id. Returns the
        /// object that was passed in, not the tracked copy, or null if saving throws.
        /// </summary>
        public horarios GuardarHorarioRelacion(string schema, ModeloDatos.horarios horario)
        {
            using (var biz = Modelo.ObtenerContexto(schema))
            {
                var h = biz.horarios.FirstOrDefault(x => x.id == horario.id);

                if (h != null)
                {
                    // SetValues copies scalar properties matched by name; navigation properties of
                    // the incoming object are not applied.
                    biz.Entry(h).CurrentValues.SetValues(horario);
                }
                else
                {
                    biz.horarios.Add(horario);
                }

                try
                {
                    biz.SaveChanges();
                    return horario;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Removes the schedule with this id if one exists. True means SaveChanges succeeded, which
        /// is also the result when no row matched and nothing was deleted; false means saving
        /// threw.
        /// </summary>
        public bool EliminarHorarioRelacion(string schema, int id)
        {
            using (var biz = Modelo.ObtenerContexto(schema))
            {
                var h = biz.horarios.FirstOrDefault(x => x.id == id);

                if (h != null)
                {
                    biz.horarios.Remove(h);
                }

                try
                {
                    biz.SaveChanges();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Records interest for the consortium's period in progress in two passes inside one
        /// transaction. The first pass covers type-0 vouchers of units whose combined balance is
        /// positive, refreshing existing interest rows or creating new ones. The second pass
        /// applies the interest lines the caller sends. idUnidad limits the work to one unit unless
        /// it is empty or "00-000", and segundo switches to the consortium's second rate.
        /// </summary>
        public string GuardarInteresesPeriodo(string schema, int idConsorcio, IList<TUnidadesCbtesRecibosIntereses> intereses, string idUnidad = null, bool segundo = false)
        {
            // A copy of es-AR with a dot as the decimal separator and a comma as the group
            // separator, for both numbers and currency, becomes the thread culture and stays set
            // after the method returns.
            CultureInfo culture = new CultureInfo("es-AR", false);
            culture.NumberFormat.CurrencyDecimalSeparator = ".";
            culture.NumberFormat.CurrencyGroupSeparator = ",";
            culture.NumberFormat.CurrencySymbol = "$";
            culture.NumberFormat.NumberDecimalSeparator = ".";
            culture.NumberFormat.NumberGroupSeparator = ",";
            Thread.CurrentThread.CurrentCulture = culture;

            using (var biz = Modelo.ObtenerContexto(schema))
            {
                // The period flagged enCurso is the target of every interest row written here. If
                // no such period exists, periConsorcio is null and reading its periodo throws
                // before the transaction starts.
                var periConsorcio = biz.periodos.FirstOrDefault(p => p.idConsorcio == idConsorcio && p.enCurso == true);
                decimal? pcInteres;
                // segundo picks PC_INTERES_2 instead of PC_INTERES; this rate is read only in the
                // second pass.
                if (segundo)
                    pcInteres = biz.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == idConsorcio).PC_INTERES_2;
                else
                    pcInteres = biz.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == idConsorcio).PC_INTERES;

                IList<TUnidadesCbtesRecibosIntereses> UnidadesINT = CargarUnidadesCbtesRecibosIntereses(schema, idConsorcio, periConsorcio.periodo, segundo);
                List<TUnidadesCbtesRecibosIntereses> cbtesImputados = new List<TUnidadesCbtesRecibosIntereses>();
                if (UnidadesINT != null)
                {
                    // "00-000" is handled like no unit, so the whole consortium is processed.
                    if (!string.IsNullOrEmpty(idUnidad) && idUnidad != "00-000")
                        UnidadesINT = UnidadesINT.Where(u => u.ID_UNIDAD == idUnidad).ToList();
                    foreach (var uni in UnidadesINT.Select(u => u.ID_UNIDAD).Distinct())
                    {
                        // A unit qualifies when VL_SALDO summed over all its rows is above zero.
                        // For example, rows of 500 and -600 total -100, so none of that unit's
                        // vouchers are taken.
                        if (UnidadesINT.Where(u => u.ID_UNIDAD == uni).Sum(t => t.VL_SALDO) > 0)
                        {
                            cbtesImputados.AddRange(UnidadesINT.Where(u => u.ID_UNIDAD == uni && u.Tipo == 0));
                        }
                    }
                }

                // Both passes and the interesGenerado flag share one ReadCommitted transaction. If
                // anything throws before Commit, the transaction is disposed uncommitted and the
                // saved changes are rolled back.
                using (var dbTransaction = biz.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        foreach (var item in cbtesImputados)
                        {
                            // An existing interest row is matched by voucher id, the voucher's own
                            // period and the current period.
                            var cbte = biz.unidades_cbtes.FirstOrDefault(u => u.ID_CBTE == item.ID);
                            var interesDB = biz.intereses.FirstOrDefault(i => i.idCbte == item.ID && i.idPeriodo == cbte.ID_PERIODO && i.alPeriodo == periConsorcio.periodo);
                            if (interesDB != null)
                            {
                                // An existing row is recalculated only if three things hold: the
                                // caller sends no line of its own for it, no payment has touched
                                // it (saldo still equals interes), and the debt, interest or
                                // percentage has changed. Example: a row with interes 50 and saldo
                                // 20 is left alone because it has been partly paid.
                                bool interesEnLista = intereses != null && intereses.FirstOrDefault(i => i.ID == interesDB.idCbte && i.ID_PERIODO == cbte.ID_PERIODO) != null;
                                bool interesEnPago = interesDB.saldo != interesDB.interes;
                                if (!interesEnLista
                                    && !interesEnPago
                                    && (interesDB.montoDeuda != item.VL_SALDO
                                    || interesDB.interes != item.Interes
                                    || interesDB.porcentaje != item.Porcentaje))
                                {
                                    interesDB.porcentaje = item.Porcentaje;
                                    // The stored debt comes from the voucher's current VL_SALDO,
                                    // with null taken as 0, while the change test above compared
                                    // against the item's VL_SALDO.
                                    interesDB.montoDeuda = cbte.VL_SALDO.GetValueOrDefault();
                                    interesDB.interes = item.Interes;
                                    interesDB.saldo = item.Interes;
                                }
                            }
                            else
                            {
                                // No row is created when either the percentage or the interest is
                                // zero.
                                if (item.Porcentaje != 0 && item.Interes != 0)
                                {
                                    ModeloDatos.intereses interes = new ModeloDatos.intereses()
                                    {
                                        idConsorcio = idConsorcio,
                                        idUnidad = cbte.ID_UNIDAD,
                                        alPeriodo = periConsorcio.periodo,
                                        idPeriodo = cbte.ID_PERIODO,
                                        idConcepto = cbte.CD_CBTE_CONCEPTO,
                                        idCbte = item.ID,
                                        montoDeuda = cbte.VL_SALDO.GetValueOrDefault(),
                                        porcentaje = item.Porcentaje,
                                        interes = item.Interes,
                                        saldo = item.Interes
                                    };
                                    biz.intereses.Add(interes);
                                }
                            }
                        }
                        // Saving here lets the second pass's queries see rows inserted in the
                        // first pass, so a voucher handled by both passes is updated rather than
                        // inserted twice.
                        biz.SaveChanges();

                        if (intereses != null)
                        {
                            foreach (var item in intereses)
                            {
                                var cbte = biz.unidades_cbtes.FirstOrDefault(u => u.ID_CBTE == item.ID);

                                // Caller lines are applied only to vouchers that exist, are not
                                // annulled, and whose stored balance still equals the balance the
                                // caller saw.
                                if (cbte != null && !cbte.LG_ANULADO && cbte.VL_SALDO == item.VL_SALDO)
                                {
                                    // The conditional operator binds more loosely than ??. With
                                    // segundo, the consortium's second rate is used; otherwise the
                                    // unit's PC_DOMINIO is used, falling back to the consortium's
                                    // first rate when PC_DOMINIO is null.
                                    decimal pcInteresUnidad = segundo ? pcInteres.GetValueOrDefault() : biz.unidades.FirstOrDefault(u => u.ID_UNIDAD == cbte.ID_UNIDAD).PC_DOMINIO ?? pcInteres.GetValueOrDefault();
                                    var interesesAlPeriodo = biz.intereses.FirstOrDefault(i => i.idCbte == item.ID && i.idPeriodo == cbte.ID_PERIODO && i.alPeriodo == periConsorcio.periodo);

                                    if (interesesAlPeriodo != null)
                                    {
                                        // Same payment guard as in the first pass: only rows whose
                                        // saldo equals interes are overwritten.
                                        if (!(interesesAlPeriodo.saldo != interesesAlPeriodo.interes))
                                        {
                                            interesesAlPeriodo.porcentaje = pcInteresUnidad;
                                            interesesAlPeriodo.montoDeuda = cbte.VL_SALDO.GetValueOrDefault();
                                            interesesAlPeriodo.interes = item.Interes;
                                            interesesAlPeriodo.saldo = item.Interes;
                                        }
                                    }
                                    else
                                    {
                                        // As in the first pass, a new row starts with its balance
                                        // equal to its interest.
                                        biz.intereses.Add(ModeloDatos.intereses.Createintereses(idConsorcio, cbte.ID_UNIDAD, periConsorcio.periodo, cbte.ID_PERIODO, cbte.CD_CBTE_CONCEPTO, item.ID, cbte.VL_SALDO.GetValueOrDefault(), pcInteresUnidad, item.Interes, item.Interes));
                                    }
                                }
                            }
                        }

                        // Only a run over the whole consortium marks the period as having
                        // generated interest. A single-unit run never sets the flag, and nothing
                        // here clears it once set.
                        if (!periConsorcio.interesGenerado)
                        {
                            if (string.IsNullOrWhiteSpace(idUnidad) || idUnidad == "00-000")
                                periConsorcio.interesGenerado = true;
                        }

                        biz.SaveChanges();
                        // Commit follows the last SaveChanges, and the success message is returned
                        // only after the commit.
                        dbTransaction.Commit();
                        return "Intereses guardados correctamente";
                    }
                    catch (System.Transactions.TransactionAbortedException)
                    {
                        return "Error, transacción abortada, no se guardaron los intereses.";
                    }
                    catch (NpgsqlException npe)
                    {
                        // Database errors return the message plus the stack trace, HTML-encoded
                        // through HttpContext.Current.
                        return "Error: " + npe.Message + "\nSQL: " + System.Web.HttpContext.Current.Server.HtmlEncode(npe.StackTrace);
                    }
                    catch (System.Exception ex)
                    {
                        // An NpgsqlException wrapped by another exception is unwrapped and
                        // reported the same way; any other exception returns its full text.
                        if (ex.InnerException != null && ex.InnerException is NpgsqlException)
                        {
                            var npe = ex.InnerException as NpgsqlException;
                            return "Error: " + npe.Message + " SQL: " + System.Web.HttpContext.Current.Server.HtmlEncode(npe.StackTrace);
                        }
                        else
                        {
                            return "Error: " + ex.ToString();
                        }
                    }
                }
            }
        }

    }

}
