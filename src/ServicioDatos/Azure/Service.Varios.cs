/*
 * Provides the consortium data operations: rounding adjustments, employee-consortium relations
 * with their schedules, and financial report queries. Each method opens its own context through
 * Modelo.ObtenerContexto(schema) and disposes it before returning, so no entity stays tracked
 * between calls. Most report methods hand a database function name and a parameter dictionary to
 * Modelo.EjecutarFuncion and materialize the rows with ToList while the context is still open.
 * Most methods also set the current thread's culture to InvariantCulture first. That setting is
 * never restored, so it carries over to later code on the same thread.
 */
using ModeloDatos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.ServiceModel;
using Microsoft.Data.Extensions;
using System.Globalization;
using System.Threading;
using System.Collections;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        /// <summary>
        /// Computes the rounding rows with CargarRedondeoUnidades, passing the fixed unit argument
        /// "00-000" and the given tipo, then hands the list straight to GuardarRedondeoUnidades and
        /// returns its result. Any exception in either step, including during enumeration, becomes
        /// false.
        /// </summary>
        public Boolean RedondeoAutomatico(string schema, int idConsorcio, int tipo, string usuario)
        {
            try
            {
                // ToList enumerates the computed rows here, inside the try, so an error while
                // producing them is caught rather than surfacing during the save.
                var redondeosCalculados = this.CargarRedondeoUnidades(schema, idConsorcio, "00-000", tipo).ToList();
                return this.GuardarRedondeoUnidades(schema, idConsorcio, -1, null, usuario, redondeosCalculados);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Annuls the rounding vouchers (TP_INGRESO "R") of the consortium's current period and
        /// logs one anulaciones row. Both changes go through the same context and are saved
        /// together. Returns false on any exception.
        /// </summary>
        public bool RevertirRedondeo(string schema, int idConsorcio, int idUsuario)
        {
            try
            {
                using (var contexto = Modelo.ObtenerContexto(schema))
                {
                    var peri = ObtenerPeriodoActualConsorcio(schema, idConsorcio);

                    // The current period comes from ObtenerPeriodoActualConsorcio, so only that
                    // period's vouchers are touched and earlier periods keep theirs.
                    foreach (var item in contexto.unidades_cbtes.Where(c => c.CD_CONSORCIO == idConsorcio && c.TP_INGRESO == "R" && c.ID_PERIODO == peri.periodo).ToList())
                    {
                        var vlSaldo = item.VL_SALDO;
                        var vlTotal = item.VL_TOTAL;
                        // Only vouchers whose balance is untouched are reverted. For example,
                        // total 0.37 with saldo 0.37 is annulled, while saldo 0.10 means part was
                        // already applied, and it is kept.
                        if (vlSaldo == vlTotal && !item.LG_ANULADO)
                        {
                            // The guard requires LG_ANULADO to be false, so this toggle always
                            // sets it to true. A second call leaves already-annulled vouchers as
                            // they are.
                            item.LG_ANULADO = !item.LG_ANULADO;
                        }
                    }

                    // The log entry is added even when no voucher matched, so a call with nothing
                    // to revert still records an annulment and returns true.
                    var anulacion = new anulaciones();
                    anulacion.descripcion = String.Format("Anulacion de comprobantes de redondeo - {0} / {1}", idConsorcio, peri.periodo);
                    anulacion.fecha = DateTime.Now;
                    anulacion.idAnulado = idConsorcio;
                    anulacion.idUsuario = idUsuario;
                    anulacion.tipo = 4;
                    contexto.anulaciones.Add(anulacion);

                    // One SaveChanges persists the voucher flags and the log row together.
                    contexto.SaveChanges();

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region Relaciones

        /// <summary>
        /// This is an explicit interface implementation, so it is reachable only through an
        /// IService reference. The rows come from the listado_relaciones function, filtered by
        /// _id_administracion.
        /// </summary>
        IList<TRelacionListado> IService.ListadoRelaciones(string schema, int idAdministracion)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                return Modelo.EjecutarFuncion<TRelacionListado>(contexto, "listado_relaciones", new Dictionary<string, object>() { { "_id_administracion", idAdministracion } }, true, true).ToList();
            }
        }

        public relaciones CargarRelacion(string schema, int idAdministracion, int idConsorcio, int idProveedor)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Include loads the schedules in the same query. The result is null when no
                // relation has this administration, consortium and employee combination.
                var result = contexto.relaciones.Include("horarios").FirstOrDefault(r => r.id_administracion == idAdministracion && r.id_consorcio == idConsorcio && r.id_empleado == idProveedor);

                if (result != null && result.horarios != null)
                {
                    foreach (var horario in result.horarios)
                    {
                        // Clearing each schedule's back-reference breaks the
                        // relation→schedule→relation cycle so the returned graph can be
                        // serialized.
                        horario.relaciones = null;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Ids of zero or below return null without opening a context. Otherwise the relation is
        /// returned with its category and schedules filled in by separate queries.
        /// </summary>
        public relaciones CargarRelacionPorId(string schema, int id)
        {
            if (id <= 0)
            { return null; }

            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var result = contexto.relaciones.FirstOrDefault(r => r.id == id);
                if (result == null)
                { return null; }

                // FirstOrDefault can leave categoria null, and the null-conditional check on the
                // next line handles that case. The category's own relaciones collection is cleared
                // to keep the graph acyclic.
                result.categoria = contexto.categoria.FirstOrDefault(c => c.id == result.id_categoria);
                if (result?.categoria?.relaciones != null)
                { result.categoria.relaciones = null; }

                // Schedules are loaded instead of through Include; EF's fix-up puts each one in
                // result.horarios. Each back-reference is cleared for the same serialization reason.
                result.horarios = new List<horarios>();
                foreach (var horario in contexto.horarios.Where(h => h.id_relacion == id))
                {
                    horario.relaciones = null;
                }

                return result;
            }
        }

        /// <summary>
        /// ids.Contains is translated into a set-membership filter in the query, so an empty array
        /// yields an empty list.
        /// </summary>
        public IList<relaciones> ListaRelacionesPorId(string schema, int[] ids)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

                return contexto.relaciones.Where(r => ids.Contains(r.id)).ToList();
            }
        }

        /// <summary>
        /// Saves a relation and reports the outcome as a user-facing Spanish message. Any exception
        /// returns the generic error text. When a stored relation with relacionOriginal.id exists,
        /// its schedules are updated in place and its values are then overwritten from
        /// relacionNueva. Otherwise relacionNueva is inserted as a new relation.
        /// </summary>
        public string GuardarRelacion(string schema, relaciones relacionOriginal, relaciones relacionNueva)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                try
                {
                    var relacion = contexto.relaciones.FirstOrDefault(r => r.id == relacionOriginal.id);

                    if (relacion != null)
                    {
                        if (relacionNueva.horarios != null)
                        {
                            foreach (var horario in relacionNueva.horarios)
                            {
                                // The checks run in order. For example, id 8 with id_relacion 5
                                // updates schedule 8. Id 8 with id_relacion -2 fails the first
                                // test and deletes schedule 8. Id 0 with id_relacion 5 is
                                // inserted.
                                if (horario.id > 0 && horario.id_relacion > 0)
                                {
                                    var horarioEdicion = contexto.horarios.FirstOrDefault(h => h.id == horario.id);
                                    // SetValues copies matching property values from the incoming
                                    // schedule onto the tracked one. If no schedule has that id,
                                    // horarioEdicion is null and the resulting exception ends up
                                    // in the generic error message.
                                    contexto.Entry(horarioEdicion).CurrentValues.SetValues(horario);
                                }
                                else if (horario.id_relacion == -2)
                                {
                                    var horarioEliminar = contexto.horarios.FirstOrDefault(h => h.id == horario.id);
                                    contexto.horarios.Remove(horarioEliminar);
                                }
                                else
                                {
                                    // This branch catches everything else, including id_relacion
                                    // values of 0, -1 or below other than -2, so such schedules
                                    // are inserted as new rows.
                                    contexto.horarios.Add(horario);
                                }
                            }
                        }

                        // The stored relation takes its values from relacionNueva, the edited
                        // relation, which also supplies the schedules in this branch.
                        contexto.Entry(relacion).CurrentValues.SetValues(relacionNueva);
                    }
                    else
                    {
                        // The duplicate check runs only for new relations (id zero or below). A
                        // positive id that was not found in the stored data is inserted without
                        // this check.
                        if (relacionNueva.id <= 0)
                        {
                            var relacionExistente = contexto.relaciones.FirstOrDefault(r => r.id_administracion == relacionNueva.id_administracion
                                                                              && r.id_consorcio == relacionNueva.id_consorcio
                                                                              && r.id_empleado == relacionNueva.id_empleado);

                            if (relacionExistente != null)
                            {
                                // Returning here skips SaveChanges, so nothing is written when the
                                // combination already exists.
                                return "Ya existe una relación entre el empleado y el consorcio seleccionados.";
                            }
                        }

                        contexto.relaciones.Add(relacionNueva);
                        if (relacionNueva.horarios != null)
                        {
                            foreach (var horario in relacionNueva.horarios)
                            {
                                // Only schedules marked with id -1 are linked to the new relation,
                                // through the navigation property. This lets EF set their foreign
                                // key once the relation's key is generated on save.
                                if (horario.id == -1)
                                {
                                    horario.relaciones = relacionNueva;
                                    contexto.horarios.Add(horario);
                                }
                            }
                        }
                    }
                    // One SaveChanges commits the relation and all schedule inserts, updates and
                    // deletes as a single unit of work.
                    contexto.SaveChanges();

                    return "Relación guardada con éxito";
                }
                catch (Exception)
                {
                    return "Hubo un error al guardar, contacte con servicio técnico.";
                }
            }
        }

        /// <summary>
        /// The base filter keeps active relations of the administration. The optional consortium
        /// and employee filters are composed onto the same IQueryable, so the database does all the
        /// filtering.
        /// </summary>
        public IList<ModeloDatos.Tipos.ComboItemStr> RelacionesCombo(string schema, int idAdministracion, int? idConsorcio, int? idProveedor)
        {
            using (var db = Modelo.ObtenerContexto(schema))
            {
                var relacionesAdm = db.relaciones.Where(relacion => relacion.id_administracion == idAdministracion && relacion.activa == true);

                if (idConsorcio.HasValue)
                {
                    relacionesAdm = relacionesAdm.Where(r => r.id_consorcio == idConsorcio);
                }

                if (idProveedor.HasValue)
                {
                    relacionesAdm = relacionesAdm.Where(r => r.id_empleado == idProveedor);
                }

                // Ordering by consortium and building the strings happen on the loaded list. For
                // example, administration 3, consortium 12, employee 40 and relation 7 give an ID
                // starting "3-12-40-7-", followed by the cuenta value, and a Nombre of "(12) - "
                // followed by the relation name.
                return relacionesAdm.ToList().OrderBy(r => r.id_consorcio).Select(relacion => new ModeloDatos.Tipos.ComboItemStr()
                {
                    ID = relacion.id_administracion + "-" + relacion.id_consorcio + "-" + relacion.id_empleado + "-" + relacion.id + "-" + relacion.cuenta,
                    Nombre = string.Format("({0}) - {1}", relacion.id_consorcio, relacion.nombre)
                }).ToList();
            }
        }

        /// <summary>
        /// Unlike RelacionesCombo, the ID here is just the relation id, no extra filters apply, and
        /// no ordering is set, so rows come back in database order.
        /// </summary>
        public IList<ModeloDatos.Tipos.ComboItem> RelacionesActivasCombo(string schema, int idAdministracion)
        {
            using (var db = Modelo.ObtenerContexto(schema))
            {
                var relaciones = db.relaciones.Where(relacion => relacion.id_administracion == idAdministracion && relacion.activa == true).ToList();

                return relaciones.Select(relacion => new ModeloDatos.Tipos.ComboItem() { ID = relacion.id, Nombre = string.Format("({0}) - {1}", relacion.id_consorcio, relacion.nombre) }).ToList();
            }
        }

        #endregion Relaciones


        public IList<ReporteFinanciero> ReporteFinanciero(string schema, int idAdministracion)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // The estado_financiero function is called with no parameters.
                return Modelo.EjecutarFuncion<ReporteFinanciero>(contexto, "estado_financiero").ToList();
            }
        }

        /// <summary>
        /// Runs select_reporte_cuentas with every filter passed through. The dates are sent as
        /// yyyy-MM-dd strings, which the invariant culture keeps in the Gregorian calendar.
        /// </summary>
        public IList<TReporteCuentasContables> ReporteCuentasContables(string schema, string periodo, DateTime? desde, DateTime? hasta, string cdValor, int tipoMov, string paramSort, string origenMov, int usuario, int consorcio, int cuenta, int categoria)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                return Modelo.EjecutarFuncion<TReporteCuentasContables>(contexto
                    , "select_reporte_cuentas"
                    , parametros: new Dictionary<string, object>() { { "paramPeriodo", periodo }
                        , { "fechaDesde", (desde ?? new DateTime(1900, 1, 1)).ToString("yyyy-MM-dd") }
                        , { "fechaHasta", (hasta ?? new DateTime(3000, 12, 30)).AddDays(1).ToString("yyyy-MM-dd") }
                        , { "cdValor", cdValor }
                        , { "tipoMov", tipoMov }
                        , { "paramSort", paramSort }
                        , { "origenMov", origenMov }
                        , { "usuario", usuario }
                        , { "consorcio", consorcio }
                        , { "cuenta", cuenta }
                        , { "categoria", categoria}
                    }).ToList();
            }
        }

        public decimal SaldoAnteriorCuentaContable(string schema, string periodo, DateTime? desde, int consorcio, int cuenta, int categoria)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Unlike ReporteCuentasContables, desde is passed as a nullable DateTime rather
                // than a formatted string, and there is no default when it is null. The function's
                // single value is returned as a decimal.
                return Modelo.EjecutarFuncionEscalar<Decimal>(contexto, "SaldoAnteriorCuentaContable", new Dictionary<string, object>() { { "_consorcio", consorcio }, { "cuenta", cuenta }, { "_fecha", desde }, { "_periodo", periodo }, { "categoria", categoria } });
            }
        }

        public TBalancePatrimonialConsorcio BalancePatrimonialConsorcio(string schema, int idConsorcio, string idPeriodo)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                try
                {
                    // Only the first row is returned. Any exception returns null, so callers
                    // cannot tell a failed query from an empty result.
                    return Modelo.EjecutarFuncion<TBalancePatrimonialConsorcio>(contexto, "BalancePatrimonialConsorcio", new Dictionary<string, object>() { { "consorcio", idConsorcio }, { "periodo", idPeriodo } }).FirstOrDefault();
                }
                catch { return null; }
            }
        }

        /// <summary>
        /// Takes only the consortium, with no period, unlike the active, liability and positive
        /// balance queries that follow.
        /// </summary>
        public IList<TNombreSaldo> SaldosCuentasPropiasConsorcio(string schema, int idConsorcio)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                return Modelo.EjecutarFuncion<TNombreSaldo>(contexto, "SaldoCuentaExclusivaConsorcio", new Dictionary<string, object>() { { "consorcio", idConsorcio } }).ToList();
            }
        }

        public IList<TNombreSaldo> SaldosCuentasActivoConsorcio(string schema, int idConsorcio, string idPeriodo)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // SaldoCuentasActivo, SaldoCuentasPasivo and SaldoCuentasPositivo are called with
                // the same _consorcio and _periodo keys; only the function name changes.
                return Modelo.EjecutarFuncion<TNombreSaldo>(contexto, "SaldoCuentasActivo", new Dictionary<string, object>() { { "_consorcio", idConsorcio }, { "_periodo", idPeriodo } }).ToList();
            }
        }

        public IList<TNombreSaldo> SaldosCuentasPasivoConsorcio(string schema, int idConsorcio, string idPeriodo)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                return Modelo.EjecutarFuncion<TNombreSaldo>(contexto, "SaldoCuentasPasivo", new Dictionary<string, object>() { { "_consorcio", idConsorcio }, { "_periodo", idPeriodo } }).ToList();
            }
        }

        public IList<TNombreSaldo> SaldosCuentasPositivoConsorcio(string schema, int idConsorcio, string idPeriodo)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                return Modelo.EjecutarFuncion<TNombreSaldo>(contexto, "SaldoCuentasPositivo", new Dictionary<string, object>() { { "_consorcio", idConsorcio }, { "_periodo", idPeriodo } }).ToList();
            }
        }

        public IList<TReporteCuentasContables> MovimientosActivosPasivosPeriodo(string schema, string periodo, int consorcio, int categoria)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Returns movements for one period, consortium and category in the same row shape
                // as ReporteCuentasContables.
                return Modelo.EjecutarFuncion<TReporteCuentasContables>(contexto, "movimientos_cuentas_activo_periodo", new Dictionary<string, object>() { { "paramPeriodo", periodo  }, { "consorcio", consorcio }, { "categoria", categoria } }).ToList();
            }
        }

        public IList<TSelectEgresosPeriodo> CargarReporteConsorcio(string schema, int idConsorcio, string idPeriodo)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Only the period and consortium vary. Every other select_egresos_periodo argument
                // is fixed: empty date, value and origin strings, tipoMov 1, sort by "fecha", and
                // idUsuario -1.
                return Modelo.EjecutarFuncion<TSelectEgresosPeriodo>(contexto, "select_egresos_periodo", new Dictionary<string, object>() { { "paramPeriodo", idPeriodo }, { "fechaDesde", ""}, { "fechaHasta", ""}, { "cdValor", ""}, { "tipoMov", 1}, { "paramSort", "fecha"}
                        , { "origenMov", ""}, { "idUsuario", -1}, { "idConsorcio", idConsorcio} }).ToList();
            }
        }

        /// <summary>
        /// Fills one TResumenEgresosConSaldo from four function calls run in sequence on the same
        /// context: expense summary, initial balances, income totals and income list. All four use
        /// the same consortium and period range.
        /// </summary>
        public ModeloDatos.Tipos.TResumenEgresosConSaldo CargarResumenLiquidaciones(string schema, int idConsorcio, string idPeriodoDesde, string idPeriodoHasta)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                ModeloDatos.Tipos.TResumenEgresosConSaldo resultado = new ModeloDatos.Tipos.TResumenEgresosConSaldo();
                var egresos = Modelo.EjecutarFuncion<ModeloDatos.Tipos.TSelectResumenEgresos>(contexto, "select_resumen_egresos", new Dictionary<string, object>() 
                { { "periodoDesde", idPeriodoDesde}
                  , { "periodoHasta", idPeriodoHasta}                
                  , { "idConsorcio", idConsorcio} }, false);
                // Each result set is materialized as soon as it returns, so every list is complete
                // before the next call and before the context is disposed.
                resultado.Egresos = egresos.ToList();

                var saldos = Modelo.EjecutarFuncion<ModeloDatos.Tipos.TSaldoPeriodo>(contexto, "obtener_saldos_iniciales_consorcio", new Dictionary<string, object>() {
                    { "consorcio", idConsorcio }
                  , { "periodo_desde", idPeriodoDesde}
                  , { "periodo_hasta", idPeriodoHasta}});
                resultado.Saldos = saldos.ToList();

                var ingresos = Modelo.EjecutarFuncion<ModeloDatos.Tipos.TIngresosConsorcioPeriodo>(contexto, "obtener_ingresos_consorcio_periodo", new Dictionary<string, object>() {
                    { "consorcio", idConsorcio }
                  , { "periodo_desde", idPeriodoDesde}
                  , { "periodo_hasta", idPeriodoHasta}});
                resultado.Ingresos = ingresos.ToList();

                // Like the expense summary above, this call passes false as the last argument and
                // uses periodoDesde/periodoHasta/idConsorcio keys instead of the
                // consorcio/periodo_desde/periodo_hasta keys of the balance calls.
                var listaingresos = Modelo.EjecutarFuncion<ModeloDatos.Tipos.TSelectResumenIngresos>(contexto, "select_resumen_ingresos", new Dictionary<string, object>() 
                { { "periodoDesde", idPeriodoDesde}
                  , { "periodoHasta", idPeriodoHasta}
                  , { "idConsorcio", idConsorcio} }, false);
                resultado.ListaIngresos = listaingresos.ToList();
                return resultado;
            }
        }
    }
}
