/*
 * Data-access operations on a building's units, each opening its own context for the given schema
 * through Modelo.ObtenerContexto and disposing it before returning. Reports call named database
 * functions through EjecutarFuncion or EjecutarFuncionEscalar, passing a dictionary of named
 * parameters. Other methods query or change unit rows directly. Saving, bulk generation and manual
 * import run inside a ReadCommitted transaction. When a unit is inserted, one
 * liquida_grupo_unidades row is added for each billing concept of its consortium.
 * CargarAvisosRecibosUnidad builds on CargarUnidadesCbtesRecibosIntereses and adds interest before
 * shaping plain dictionaries for JSON output.
 */
using ModeloDatos;
using ModeloDatos.Tipos;
using Newtonsoft.Json;
using NLog;
using ServicioDatos.Azure.Code;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.ServiceModel.Activation;
using System.Threading;
using System.Threading.Tasks;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
		#region Unidades resumen de cuenta

		public System.Collections.Generic.IList<TResumenCuentaUnidades> UnidadesResumenCuenta(string schema, int idConsorcio, bool mostrarAnulados, bool saldoCero, string periodo, string idUnidad, string concepto, string desde, string hasta)
		{
            // Sets the invariant culture on the current thread, so number parsing in the period
            // loop below does not depend on the server's regional settings; the setting stays on
            // the thread after the method returns.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
			{
                // The consortium is read only for its liquida_periodo_adelantado flag;
                // SingleOrDefault throws if the id matches more than one row.
                consorcios consorcio =
				    (from c in contexto.consorcios
					where c.CD_CONSORCIO == idConsorcio
				    select c).SingleOrDefault();

                // Keys must match the parameter names the database function expects; every filter
                // is passed through as received.
                Dictionary<string, object> parametros = new Dictionary<string, object>
				{
					{ "idConsorcio", idConsorcio },
					{ "anulado", mostrarAnulados },
					{ "saldoCero", saldoCero },
					{ "periodo", periodo },
					{ "idUnidad", idUnidad },
					{ "concepto", concepto },
					{ "desde", desde },
					{ "hasta", hasta }
				};

				// Rows are ordered by unit and then by issue date before any period is shifted, so
				// the shift does not change the order.
				var items = contexto.EjecutarFuncion<TResumenCuentaUnidades>("ResumenCuentaUnidades", parametros).OrderBy(c => c.ID_UNIDAD).ThenBy(c => c.DT_EMISION).ToList();

			    var retval = new List<TResumenCuentaUnidades>();

                foreach (TResumenCuentaUnidades unidad in items)
                {
                    // When the consortium bills a period in advance, each period label
                    // "year-month" moves one month forward, with December rolling into January of
                    // the next year.
                    if (consorcio.liquida_periodo_adelantado)
                    {
                        // Worked example: "2023-12" splits into year 2023 and month 12, the month
                        // becomes 13, wraps to 1 with year 2024, and the label becomes "2024-1".
                        int mes = Convert.ToInt32(unidad.ID_PERIODO.Split('-')[1]);
                        int anio = Convert.ToInt32(unidad.ID_PERIODO.Split('-')[0]);
                        mes++;
                        if (mes > 12)
                        {
                            mes = 1;
                            anio++;
                        }
                        // The month is written without zero padding, so "2024-05" becomes
                        // "2024-6".
                        unidad.ID_PERIODO = $"{anio}-{mes}";
                    }
                    retval.Add(unidad);
                }

                return retval;
			}
		}

        #endregion

        #region Unidades estado de cuenta

        public System.Collections.Generic.IList<TEstadoCuentaUnidad> EstadoCuentaUnidad(string schema, string idUnidad, DateTime fechaDesde, DateTime fechaHasta)
		{
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
			{
				Dictionary<string, object> parametros = new Dictionary<string, object>
				{
                    { "unidad", idUnidad },
					{ "desde", fechaDesde },
					{ "hasta", fechaHasta }
				};

				// Rows come back in whatever order the function yields them; no ordering is
				// applied here.
				return contexto.EjecutarFuncion<TEstadoCuentaUnidad>("ResumenCuentaUnidad", parametros).ToList();
			}
		}

		public decimal SaldoAnteriorUnidad(string schema, string idUnidad, DateTime fechaDesde)
		{
			using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
			{
				Dictionary<string, object> parametros = new Dictionary<string, object>
					{
                        { "unidad", idUnidad },
						{ "fecha", fechaDesde }
					};

				// The scalar is returned as a decimal balance for the unit before fechaDesde.
				return contexto.EjecutarFuncionEscalar<decimal>("SaldoAnteriorUnidad", parametros);
			}
		}

		#endregion

		#region Unidades generales

		public unidades CargarUnidad(string schema, string idUnidad)
		{
			using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
			{
				// Returns null when no unit has that id.
				return
					(from u in contexto.unidades
					 where u.ID_UNIDAD == idUnidad
					 select u).FirstOrDefault();
			}
		}

        public string NombreUnidad(string schema, string idUnidad)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                unidades uni =
                    (from u in contexto.unidades
                     where u.ID_UNIDAD == idUnidad
                     select u).FirstOrDefault();
                // Builds a display name such as "0001-3B, Unidad 1" from number, floor, letter and
                // billing name; null parts concatenate as empty text.
                return uni.NO_UNIDAD + "-" + uni.DS_PISO + uni.DS_LETRA + ", " + uni.DS_LIQUIDACION_NOMBRE;
            }
        }

        #endregion

        #region Recibos

        public System.Collections.Generic.IList<TReciboUnidad> RecibosUnidadReporte(string schema, int[] recibos)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                Dictionary<string, object> parametros = new Dictionary<string, object>
				{
					{ "idRecibos", recibos }
				};

                // The whole array of receipt ids goes to the function as one parameter.
                return contexto.EjecutarFuncion<TReciboUnidad>("rep_recibos_unidad", parametros).ToList();
            }
        }

        public bool EsCobranzaMultiple(string schema, int movimiento)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                Dictionary<string, object> parametros = new Dictionary<string, object>
				{
					{ "movimiento", movimiento }
				};

                // Returns the function's boolean answer for the movement id.
                return contexto.EjecutarFuncionEscalar<bool>("es_cobranza_multiple", parametros);
            }
        }

        #endregion

        #region Morosos

        public System.Collections.Generic.IList<TMoroso> ListadoMorosos(string schema, int idConsorcio, string idUnidad, int periodosDeuda, decimal minimoDeuda)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                Dictionary<string, object> parametros = new Dictionary<string, object>
				{
					{ "id_consorcio", idConsorcio },
					{ "id_unidad", idUnidad },
					{ "periodos_deuda", periodosDeuda },
					{ "minimo_deuda", minimoDeuda }
				};

                // Passes the debt thresholds as given: number of owed periods and minimum amount.
                return contexto.EjecutarFuncion<TMoroso>("listado_morosos", parametros).ToList();
            }
        }

        #endregion

        #region Unidades manual

        /// <summary>
        /// Indica si el consorcio puede agregar más unidades de acuerdo a la cantidad contratada
        /// </summary>
        /// <param name="idConsorcio"></param>
        /// <returns>True, si puede. False, si no puede</returns>
        public bool PuedeAgregarUnidad(string schema, int idConsorcio)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                // Counts units of the consortium that are not of type "PT"; units with a null type
                // are included explicitly.
                int cantidadUnidades =
                    (from u in contexto.unidades
                     where u.CD_CONSORCIO == idConsorcio && (u.CD_UNIDAD_TIPO != "PT" || u.CD_UNIDAD_TIPO == null)
                     select u).Count();

                short? cantidadContratada =
                    (from c in contexto.consorcios
                     where c.CD_CONSORCIO == idConsorcio
                     select c).FirstOrDefault().QT_UNIDAD;

                // A null contracted quantity counts as 0, so the result is then false. Example: 10
                // contracted and 10 counted gives false, 10 and 9 gives true.
                return (cantidadContratada ?? 0) > cantidadUnidades;
            }
        }

        public int CantidadUnidades(string schema, int idConsorcio, bool sinPorterias)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                // An idConsorcio of -1 or less counts units of every consortium; sinPorterias
                // false counts every type.
                return (from u in contexto.unidades
                        where (idConsorcio > -1 ? u.CD_CONSORCIO == idConsorcio: true)
                        && (sinPorterias ? u.CD_UNIDAD_TIPO != "PT" : true)
                        select u).Count();
            }
        }

        public bool GuardarUnidad(string schema, unidades unidad)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // The connection is opened explicitly so the queries, SaveChanges and the commit
                // all use the one connection that carries the transaction.
                contexto.Database.Connection.Open();

                using (var transaccion = contexto.Database.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // An existing row decides between insert and update; state "A" on the
                        // incoming unit marks an insert request.
                        var actual = contexto.unidades.FirstOrDefault(u => u.ID_UNIDAD == unidad.ID_UNIDAD);

                        if (actual == null)
                        {
                            // A new unit without state "A" is rejected with false; nothing is
                            // saved, and the transaction is disposed without a commit.
                            if (unidad.CD_UNIDAD_ESTADO != "A") return false;

                            // The "A" marker is cleared so it is not stored on the inserted row.
                            unidad.CD_UNIDAD_ESTADO = null;

                            if (string.IsNullOrWhiteSpace(unidad.Data))
                            {
                                // An empty or whitespace Data value gets a default JSON payload
                                // with Imprimir set to true.
                                unidad.Data = JsonConvert.SerializeObject(new ExtraDataUnidades{
                                    Imprimir = true
                                });
                            }

                            contexto.unidades.Add(unidad);

                            // Each billing concept of the unit's consortium gets a group row for
                            // the new unit with PC_GRUPO 0.
                            foreach (var conceptosfacturacion in contexto.conceptosfacturacion.Where(c => c.idconsorcio == unidad.CD_CONSORCIO).ToList())
                            {
                                var nuevoId = 0L;

                                // The next id is the table maximum plus one. The Max query reads
                                // only saved rows, so rows added earlier in this loop are counted
                                // from the context's local rows.
                                if (contexto.liquida_grupo_unidades.Any())
                                    nuevoId = contexto.liquida_grupo_unidades.Max(l => l.id);
                                nuevoId = contexto.liquida_grupo_unidades.Local.Select(l => l.id).Concat(new[] { nuevoId }).Max();

                                // Example: with a saved maximum id of 40 and two concepts, the
                                // first pass finds 40 and adds 41; the second still reads 40 from
                                // the table but 41 from the local rows, so it adds 42.
                                contexto.liquida_grupo_unidades.Add(
                                    new liquida_grupo_unidades()
                                    {
                                        CD_CONSORCIO = conceptosfacturacion.idconsorcio,
                                        ID_CONCEPTO = conceptosfacturacion.id,
                                        ID_UNIDAD = unidad.ID_UNIDAD,
                                        id = nuevoId + 1,
                                        PC_GRUPO = 0
                                    });
                            }
                        }
                        else
                        {
                            // An existing unit sent with state "A" is rejected, so an insert
                            // request never overwrites a row.
                            if (unidad.CD_UNIDAD_ESTADO == "A") return false;
                        }

                        // For an update, scalar values of the incoming unit are copied onto the
                        // tracked row; a new unit was already added above.
                        if (actual != null)
                            contexto.Entry(actual).CurrentValues.SetValues(unidad);

                        // The unit and its group rows are written in one SaveChanges and committed
                        // together.
                        contexto.SaveChanges();
                        transaccion.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(LogLevel.Error, ex, "Error al guardar unidad");
                        // The error is logged and rethrown, so the transaction is disposed without
                        // a commit.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Generar las unidades
        /// </summary>
        /// <param name="idConsorcio">Código de consorcio</param>
        /// <param name="cantidad">Cantidad</param>
        /// <returns>Verdadero, si pudo generarlas, falso si no</returns>
        public bool GenerarUnidades(string schema, int idConsorcio, int cantidad, string excluir)
        {
            List<unidades> unidades = new List<unidades>();

            // i is the candidate unit number and nroGenerada counts the units created, so skipped
            // numbers do not reduce the total.
            for (int i = 1, nroGenerada = 1; nroGenerada <= cantidad;)
            {
                // Exclusions are compared as plain decimal text, so "2" skips unit 2. Example:
                // cantidad 3 with excluir "2" creates units 1, 3 and 4.
                if (excluir.Split(',').Contains(i.ToString()))
                {
                    i++;
                    continue;
                }
                // For consortium 7 and number 3 this gives NO_UNIDAD "0003", ID_UNIDAD "0007-0003"
                // and the name "Unidad 3".
                unidades.Add(
                    new unidades()
                    {
                        CD_CONSORCIO = idConsorcio,
                        NO_UNIDAD = i.ToString("0000"),
                        ID_UNIDAD = string.Format("{0:0000}-{1:0000}", idConsorcio, i),
                        DS_LIQUIDACION_NOMBRE = "Unidad " + i,
                    });
                i += 1;
                nroGenerada++;
            }

            // All units are built in memory first, then saved in a single transaction.
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                using (var transaccion = contexto.Database.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        foreach (var unidad in unidades)
                            contexto.unidades.Add(unidad);

                        contexto.SaveChanges();
                        transaccion.Commit();
                        return true;
                    }
                    catch
                    {
                        // Any failure returns false; without a commit no unit is kept.
                        return false;
                    }
                }
            }
        }

        #endregion

        #region Listado de correo

        public System.Collections.Generic.IList<unidades> ObtenerUnidadesParaListado(string schema, int idConsorcio, bool consejo, bool expensas, bool notificaciones)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                // idConsorcio 0 or less lists every consortium. A true flag keeps only units with
                // that flag set, and a false flag applies no filter. Results are sorted by
                // consortium and unit number.
                return (from u in contexto.unidades
                        where (idConsorcio > 0 ? u.CD_CONSORCIO == idConsorcio : true) &&
                           (consejo ? u.LG_CONSEJO == true : true) &&
                           (expensas ? u.LG_CORREO_EXP == true : true) &&
                           (notificaciones ? u.LG_CORREO_NOT == true : true)
                        orderby u.CD_CONSORCIO, u.NO_UNIDAD
                        select u).ToList();
            }
        }

        #endregion

        #region Gestion Expensa

        public bool ModificarComprobanteUnidad(string schema, int idComprobante, decimal monto, string detalle)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                // The voucher is looked up by id; SingleOrDefault throws if the id matches more
                // than one row.
                var item = (from c in contexto.unidades_cbtes
                            where c.ID_CBTE == idComprobante
                            select c).SingleOrDefault();
                // The detail is always replaced.
                item.DS_CBTE_DETALLE = detalle;

                // A zero amount leaves the amounts unchanged; any other amount sets both total and
                // balance. For example, 1500 sets both to 1500, which also resets the balance.
                if (monto != decimal.Zero)
                {
                    item.VL_TOTAL = monto;
                    item.VL_SALDO = monto;
                }

                contexto.SaveChanges();
                // Returns true once SaveChanges completes.
                return true;
            }
        }

        public System.Collections.Generic.IList<TUnidadesCbtesRecibosIntereses> CargarUnidadesCbtesRecibosIntereses(string schema, int idConsorcio, string idPeriodo, bool segundo)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                Dictionary<string, object> parametros = new Dictionary<string, object>
                    {
                        { "consorcio", idConsorcio },
                        { "segundo", segundo }
                    };

                // Only the consortium and the segundo flag are passed to the function.
                return contexto.EjecutarFuncion<TUnidadesCbtesRecibosIntereses>("unidades_cbtes_recibos_interes", parametros).ToList();
            }
        }

        #endregion

        #region Gestion Administración

        public int EliminarUnidad(string schema, string idUnidad)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                unidades unidad =
                    (from u in contexto.unidades
                     where u.ID_UNIDAD == idUnidad
                     select u).FirstOrDefault();

                if (unidad != null)
                {
                    // All four dependency lists are loaded before any check so that the return
                    // code can be chosen.
                    var cbtes = (from c in contexto.unidades_cbtes
                                 where c.ID_UNIDAD == idUnidad
                                 select c).ToList();

                    var reci = (from r in contexto.unidades_recibo
                                where r.idUnidad == idUnidad
                                select r).ToList();

                    var movs = (from d in contexto.movimientos_detalle
                                where d.idUnidad == idUnidad
                                select d).ToList();

                    var prov = (from c in contexto.proveed_cbtes_detalle
                                where c.ID_UNIDAD == idUnidad
                                select c).ToList();

                    // Return codes are checked in order, and the first match wins: 1 vouchers, 2
                    // receipts, 3 movement details, 4 supplier voucher details. -1 means the unit
                    // was not found, and 0 means it was deleted.
                    if (cbtes.Count > 0)
                        return 1;

                    if (reci.Count > 0)
                        return 2;

                    if (movs.Count > 0)
                        return 3;

                    if (prov.Count > 0)
                        return 4;

                    var grupos =
                        (from l in contexto.liquida_grupo_unidades
                         where l.ID_UNIDAD == idUnidad select l).ToList();

                    // Group rows are removed together with the unit in the same SaveChanges.
                    if (grupos.Any())
                        contexto.liquida_grupo_unidades.RemoveRange(grupos);

                    contexto.unidades.Remove(unidad);
                    contexto.SaveChanges();
                    return 0;
                }
                return -1;
            }
        }

        #endregion

        #region Unidades para ajuste manual

        /// <summary>
        /// Inserts units flagged "A" that do not exist yet, and updates selected fields on existing
        /// units that are not flagged "A". Existing units flagged "A" and new units without the
        /// flag are ignored. The returned list is empty, or null when anything fails (nothing is
        /// saved then).
        /// </summary>
        public System.Collections.Generic.IList<ModeloDatos.Tipos.ComboItem> GenerarUnidadesManual(string schema, System.Collections.Generic.IList<unidades> unis)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                // Opened explicitly, as in GuardarUnidad, so all work shares the transaction's
                // connection.
                contexto.Database.Connection.Open();
                using (var transaccion = contexto.Database.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    // Nothing is added to this list, so success returns an empty list.
                    List<ModeloDatos.Tipos.ComboItem> resultado = new List<ModeloDatos.Tipos.ComboItem>();
                    try
                    {
                        // All incoming units are assumed to share the first unit's consortium. An
                        // empty list throws, and the call returns null.
                        var idConsorcio = unis.FirstOrDefault().CD_CONSORCIO;
                        // Existing units and billing concepts are loaded once, and each incoming
                        // unit is matched in memory against them.
                        var unisActuales = contexto.unidades.Where(u => u.CD_CONSORCIO == idConsorcio).ToList();
                        var conceptos =
                            contexto.conceptosfacturacion.Where(c => c.idconsorcio == idConsorcio).ToList();

                        foreach (var unidad in unis)
                        {
                            var actual = unisActuales.FirstOrDefault(u => u.ID_UNIDAD == unidad.ID_UNIDAD);

                            if (actual == null)
                            {
                                if (unidad.CD_UNIDAD_ESTADO == "A")
                                {
                                    // Clears the insert marker and the use code before the unit is
                                    // added.
                                    unidad.CD_UNIDAD_ESTADO = null;
                                    unidad.CD_UNIDAD_USO = null;
                                    contexto.unidades.Add(unidad);

                                    foreach (var conceptosfacturacion in conceptos)
                                    {
                                        var nuevoId = 0L;

                                        // Same id scheme as in GuardarUnidad: the maximum saved id
                                        // or id added earlier, plus one.
                                        if (contexto.liquida_grupo_unidades.Any())
                                            nuevoId = contexto.liquida_grupo_unidades.Max(l => l.id);
                                        nuevoId = contexto.liquida_grupo_unidades.Local.Select(l => l.id).Concat(new[] { nuevoId }).Max();

                                        contexto.liquida_grupo_unidades.Add(
                                            new liquida_grupo_unidades()
                                            {
                                                CD_CONSORCIO = conceptosfacturacion.idconsorcio,
                                                ID_CONCEPTO = conceptosfacturacion.id,
                                                ID_UNIDAD = unidad.ID_UNIDAD,
                                                id = nuevoId + 1,
                                                PC_GRUPO = 0
                                            });
                                    }
                                }
                            }
                            else
                            {
                                // Only these six fields are copied onto an existing unit; all
                                // other stored values are kept.
                                if (unidad.CD_UNIDAD_ESTADO != "A")
                                {
                                    actual.CD_UNIDAD_TIPO = unidad.CD_UNIDAD_TIPO;
                                    actual.DS_PISO = unidad.DS_PISO;
                                    actual.DS_LETRA = unidad.DS_LETRA;
                                    actual.DS_CAMPO_1 = unidad.DS_CAMPO_1;
                                    actual.DS_LIQUIDACION_NOMBRE = unidad.DS_LIQUIDACION_NOMBRE;
                                    actual.ExtraData = unidad.ExtraData;
                                }
                            }
                        }

                        // Inserts, group rows and updates are written in one SaveChanges and
                        // committed together; an exception returns null before the commit.
                        contexto.SaveChanges();
                        transaccion.Commit();
                    }
                    catch { return null; }
                    return resultado;
                }
            }
        }

        /// <summary>
        /// Registra los comprobantes de ajuste manual de las unidades
        /// </summary>
        /// <param name="items">Comprobantes a registrar</param>
        /// <returns>Verdadero, si se realizó el comprobante, falso si no</returns>
        public bool GuardarMovimientoMasivoUnidad(string schema, IList<unidades_cbtes> items)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                try
                {
                    // The current period comes from the first item's consortium, or -1 when that
                    // is null. An empty list throws and is caught below, returning false.
                    var periodoActual =
                        ObtenerPeriodoActualConsorcio(schema, items.FirstOrDefault().CD_CONSORCIO ?? -1).periodo;
                    foreach (var unidadesCbtes in items)
                    {
                        // Every voucher is given ID_CBTE -1 and the current period, overriding
                        // what the caller sent.
                        unidadesCbtes.ID_CBTE = -1;
                        unidadesCbtes.ID_PERIODO = periodoActual;
                        // The concept id is taken from the concepts with idconsorcio -1 that match
                        // the voucher's concept code; if no concept matches, the call throws and
                        // the method returns false.
                        unidadesCbtes.idConcepto =
                            contexto.conceptosfacturacion.FirstOrDefault(
                                c => c.idconsorcio == -1 && c.codigo == unidadesCbtes.CD_CBTE_CONCEPTO)
                                .id;

                        contexto.unidades_cbtes.Add(unidadesCbtes);
                    }

                    // True only when SaveChanges wrote at least one row.
                    return contexto.SaveChanges() > 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        #endregion

        #region Avisos recibos en formato JSON

        public async Task<System.Collections.Generic.IList<System.Collections.Generic.IDictionary<string, object>>> CargarAvisosRecibosUnidad(string schema, int idConsorcio, string idPeriodo, bool incluirSaldoCero)
        {
            var items = new List<IDictionary<string, object>>();

            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                var consorcio = contexto.consorcios.SingleOrDefault(c => c.CD_CONSORCIO == idConsorcio);
                // Units with their balances and accrued interest come from the database function;
                // the consortium row supplies the mora rate and the electronic payment flag.
                var unidadesConIntereses = CargarUnidadesCbtesRecibosIntereses(schema, idConsorcio, idPeriodo, false);

                //Itera cada unidad calculando los intereses
                foreach (var _unid in unidadesConIntereses)
                {
                    // A non-zero rate adds a percentage of the balance. Example: rate 3, balance
                    // 1000 and interest 5 give 5 + 30 = 35.
                    if (consorcio.PC_INTERES_UNI_MORA.GetValueOrDefault() != 0)
                        _unid.Intereses += (_unid.VL_SALDO * consorcio.PC_INTERES_UNI_MORA) / 100;

                    // Interest is rounded to 2 decimals with banker's rounding, so 12.345 becomes
                    // 12.34; a null interest becomes 0.
                    _unid.Intereses = Math.Round(_unid.Intereses.GetValueOrDefault(), 2, MidpointRounding.ToEven);
                    // The balance now includes interest, so "Expensa" below reports the total.
                    _unid.VL_SALDO += _unid.Intereses;
                }

                //Si corresponde agregar las unidades con saldo cero
                if (incluirSaldoCero)
                {
                    // Zero-balance rows are built from CargarUnidadesDeConsorcio using the already
                    // open context.
                    var unidadesConSaldoCero = CargarUnidadesDeConsorcio(contexto, idConsorcio);
                    foreach (var uni in unidadesConSaldoCero)
                    {
                        // A unit already in the list is skipped.
                        if (unidadesConIntereses.Any(u => u.ID_UNIDAD == uni.ID_UNIDAD)) continue;

                        // New rows carry a zero balance and zero water amounts, with number and
                        // email taken from the unit.
                        unidadesConIntereses.Add(new ModeloDatos.Tipos.TUnidadesCbtesRecibosIntereses
                        {
                            ID_UNIDAD = uni.ID_UNIDAD,
                            VL_SALDO = 0,
                            SALDO_AGUA = 0,
                            INTERESES_AGUA = 0,
                            AJUSTE_AGUA = 0,
                            NO_UNIDAD = uni.NO_UNIDAD,
                            EMAIL = uni.DS_CORREO
                        });
                    }
                }

                foreach (var unidad in unidadesConIntereses)
                {
                    // Each unit becomes one dictionary with fixed keys: Unidad, No_Unidad, Email,
                    // Expensa, Agua, Pago_Electronico and Partes.
                    var item = new Dictionary<string, object>();
                    item.Add("Unidad", unidad.ID_UNIDAD);
                    item.Add("No_Unidad", unidad.NO_UNIDAD);
                    item.Add("Email", unidad.EMAIL);
                    item.Add("Expensa", unidad.VL_SALDO);
                    item.Add("Agua", 0);
                    item.Add("Pago_Electronico", consorcio.LG_INDICA_MEDIO_PAGO_ELECTRONICO);
                    // Partes starts empty and gains at most one part, for water.
                    item.Add("Partes", new List<Dictionary<string, object>>());

                    // When the unit has a water balance, one part is added carrying SALDO_AGUA under
                    // the "Agua" key, while the top level keeps "Agua" at 0.
                    if (unidad.SALDO_AGUA > 0)
                    {
                        var itemAgua = new Dictionary<string, object>();
                        itemAgua.Add("Expensa", 0);
                        itemAgua.Add("Agua", unidad.SALDO_AGUA);
                        (item["Partes"] as List<Dictionary<string, object>>).Add(itemAgua);
                    }

                    items.Add(item);
                }
            }

            // Units appear in the function's order, followed by any zero-balance units added
            // above.
            return items;
        }

        #endregion
    }
}
