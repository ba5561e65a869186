/*
 * Builds the expense lines of a consortium's settlement period and serves related reads and
 * writes: receipt and balance reports, rubros, and group balances. The expense path starts in
 * CargarGastosConsorcioEnContexto. It loads the period's report rows through
 * CargarReporteConsorcio and gives each row a group assignment in a local list. It then returns
 * either plain detail lines or detail lines mixed with totals per account, per supplier or per
 * both, following flags on the consortium's accounts. Most other public methods open a context for
 * the given schema through Modelo.ObtenerContexto and dispose it before returning, so their
 * results are already loaded into lists.
 */
namespace ServicioDatos.Azure
{
    using System;
    using System.IO.Compression;
    using System.ServiceModel.Activation;
    using System.Data;
    using Microsoft.Data.Extensions;
    using ModeloDatos.Tipos;
    using System.Collections.Generic;
    using System.Collections;
    using System.Data.Entity;
    using System.Linq;
    using ModeloDatos;
    using System.Data.Common;
    using System.ServiceModel;
    using System.Web;
    using ServicioDatos.Azure.Code;
    using Tipos;
    using System.Threading.Tasks;
    using System.Globalization;
    using System.Threading;

    public partial class Service : IService
    {
        #region Metodos Liquidaciones
        /// <summary>
        /// Works on a caller-supplied context, which it does not dispose. Returned lines have
        /// Categoria 1 for detail lines and 2, 3 or 4 for totals per account, per supplier or per
        /// account and supplier. Exempt detail lines are always dropped.
        /// </summary>
        public IList<LineaGastos> CargarGastosConsorcioEnContexto(ModeloDatosContext contexto, String schema, Int32 idConsorcio, String idPeriodo)
        {
            #region movimientos por grupo
            // Starts empty so the loop below can add entries even when nothing is stored for the
            // period.
            var movsPorGrupo = new List<movimientos_por_grupo>();
            // Only non-annulled groups are loaded; they are used solely to find the principal
            // group for report rows that have no stored assignment.
            var grupos = contexto.liquida_grupos.Where(grupo => grupo.CD_CONSORCIO == idConsorcio && grupo.LG_ANULADO == false).ToList();

            // Only entries of type 1 (expense) for this consortium and period are considered.
            var movsPorGrupoq = contexto.movimientos_por_grupo.Where(movPorgrupo => movPorgrupo.idConsorcio == idConsorcio && movPorgrupo.idPeriodo == idPeriodo && movPorgrupo.tipo == 1);
            if (movsPorGrupoq != null && movsPorGrupoq.Count() > 0)
            {
                movsPorGrupo = movsPorGrupoq.ToList();
            }
            #endregion

            // Accounts with idConsorcio -1 are shared defaults that apply to every consortium.
            var cuentasTodas = contexto.cuentas.Where(c => c.idConsorcio == idConsorcio || c.idConsorcio == -1);

            // A consortium's own account replaces the shared one with the same subrubro. Example:
            // if subrubro 12 exists for consortium 5 and for -1, only consortium 5's row is kept;
            // subrubro 13 defined only for -1 is kept as is.
            var cuentas = cuentasTodas
                .Where(c => c.idConsorcio == idConsorcio ||
                            (c.idConsorcio == -1 &&
                            !cuentasTodas
                            .Where(t => t.idConsorcio == idConsorcio)
                            .Select(t => t.CD_LIQUIDA_SUBRUBRO).Contains(c.CD_LIQUIDA_SUBRUBRO)))
                .ToList();

            // The three grouping lists split accounts by the two total flags: subrubro only,
            // supplier only, or both. An account with neither flag stays in none of them, so its
            // lines are shown one by one. The lists hold CD_LIQUIDA_SUBRUBRO values and are later
            // matched against each line's IdCuenta.
            var ctasAgruparPorCuenta = cuentas
                .Where(cta => cta.LG_LIQ_TOTAL_SUBRUBRO && !cta.LG_LIQ_TOTAL_PROVEEDOR)
                .Select(cta => cta.CD_LIQUIDA_SUBRUBRO).ToList();

            var ctasAgruparPorProveedor = cuentas
                .Where(cta => !cta.LG_LIQ_TOTAL_SUBRUBRO && cta.LG_LIQ_TOTAL_PROVEEDOR)
                .Select(cta => cta.CD_LIQUIDA_SUBRUBRO).ToList();

            var ctasAgruparAmbas = cuentas
                .Where(cta => cta.LG_LIQ_TOTAL_SUBRUBRO && cta.LG_LIQ_TOTAL_PROVEEDOR)
                .Select(cta => cta.CD_LIQUIDA_SUBRUBRO).ToList();

            // Feeds LG_MOSTRAR_CBTE_PROPIO, which is set on every returned line at the end.
            var ctasMostrarNroCbte = cuentas
                .Where(cta => cta.LG_LIQ_MOSTRAR_CBTE)
                .Select(cta => cta.CD_LIQUIDA_SUBRUBRO).ToList();

            // Annulled rows are still in this set; they are excluded only when lines are
            // projected, so the group-completion loop below also visits them.
            var selectReporteConsorcios = CargarReporteConsorcio(schema, idConsorcio, idPeriodo); // PERFORMANCE! Traigo todo y lo proceso en nuestro lado.

            #region Completo movimientos por grupo
            // Any report row without a stored group entry gets one here, in the local list only;
            // nothing in this method adds these entries to the context or saves them.
            foreach(var itemgasto in selectReporteConsorcios) {
                var codmovimiento = itemgasto.idMovimiento ?? -1;
                var nrolinea = itemgasto.nroLinea ?? 0;
                // The lookup compares the row's raw nullable idMovimiento and nroLinea, while the
                // new entry stores -1 and 0 in place of nulls.
                if(movsPorGrupo.Where(m => m.idMovimiento == itemgasto.idMovimiento && m.nroLinea  == itemgasto.nroLinea).Count() <= 0) {
                    	
					var movimientoGrupo = new movimientos_por_grupo();
					movimientoGrupo.idConsorcio = idConsorcio;
					// This takes the active (not annulled) group marked principal. Without one, the
					// line gets no group (-1).
					movimientoGrupo.idGrupo = grupos.FirstOrDefault(g => g.principal == true)?.id ?? -1;
					movimientoGrupo.idMovimiento =  codmovimiento;
					movimientoGrupo.nroLinea = nrolinea;
					movimientoGrupo.idPeriodo = idPeriodo;
					movimientoGrupo.importe = itemgasto.importe.GetValueOrDefault();
					movimientoGrupo.tipo = 1; // Gasto.
					movsPorGrupo.Add(movimientoGrupo);
                }
            }
            #endregion

            // Maps each non-annulled report row to a detail line. Missing ids mostly become -1 or
            // 0, a missing invoice number becomes an empty string, and an empty description falls
            // back to the subrubro name.
            var queryAsientos =
                from gasto in selectReporteConsorcios
                where gasto.anulado == false 
                select new LineaGastos {
					IdImporte = gasto.idImporte.GetValueOrDefault(),
					IdMovimiento = gasto.idMovimiento.GetValueOrDefault(),

                    IdGasto = null,
					IdUnidadOperativa = gasto.idUnidadOperativa.GetValueOrDefault(-1),
					IdConsorcio = gasto.idConsorcio.GetValueOrDefault(),
					Periodo = gasto.periodo == "0" || gasto.periodo == String.Empty ? idPeriodo : gasto.periodo,
					IdProveedor = gasto.idProveedor.GetValueOrDefault(-1),
                    NombreProveedor = gasto.nombreProveedor,
					IdCuenta = gasto.idCuenta.GetValueOrDefault(),
					SubCuenta = gasto.SubCuenta.GetValueOrDefault(-1),
					NumeroFactura = gasto.numeroFactura ?? String.Empty,
					Fecha = gasto.fecha.GetValueOrDefault(),
					Rubro = gasto.rubro,
					Subrubro = gasto.subrubro,
					CbteAFIP = gasto.bDI,
					Observaciones = gasto.observaciones,
					Descripcion = String.IsNullOrEmpty(gasto.descripcion) ? gasto.subrubro : gasto.descripcion,
					Importe = gasto.importe.GetValueOrDefault(),
					ImporteSinIva = gasto.importeSinIva.GetValueOrDefault(),
					Tipo = gasto.tipo,
					IdSubRubro = gasto.IdSubRubro.GetValueOrDefault(-1),
					Seccion = gasto.seccion,
					IdRubro = gasto.IdRubro.GetValueOrDefault(),
					Orden = gasto.orden.GetValueOrDefault(),
					Fila = gasto.fila,
					itemOrden = gasto.OrdenImpresion ?? 0,
					Exenta = gasto.exenta.GetValueOrDefault(),
					Centavos = gasto.centavos.GetValueOrDefault(),
					TipoMovimiento = gasto.TipoMovimiento,
					Prorrateable = gasto.Prorrateable.GetValueOrDefault(),
					IGENeto = gasto.IGE_neto.GetValueOrDefault(),
					Orden2 = gasto.orden2.GetValueOrDefault(),
					ImportePagado = gasto.ImportePagado ?? 0,
					Nivel = 1,
					Categoria = 1
				};

            // Every entry in movsPorGrupo has tipo 1, so this holds whenever the list is
            // non-empty. After the loop, that is the case whenever the report returned at least
            // one row or stored entries exist.
            if (movsPorGrupo.Where(m => m.tipo == 1).Count() > 0)
            {
                // Only lines of movement type 1 take part in grouping; lines of other types are
                // left out of the result in this branch.
                var asientosGasto = from gasto in queryAsientos
                                    where gasto.TipoMovimiento == 1 // Gasto. 
                                    select gasto;

                // Open lines are those of accounts that are not totalled; the others are shown
                // only through their totals below.
                var gastosAbiertos = from gasto in asientosGasto
                                     where
                                         movsPorGrupo.Any(
                                             mp =>
                                                 mp.idMovimiento == gasto.IdMovimiento && mp.nroLinea == gasto.IdReferenciaFila
                                                ) && !ctasAgruparPorCuenta.Contains(gasto.IdCuenta) && !ctasAgruparPorProveedor.Contains(gasto.IdCuenta) && !ctasAgruparAmbas.Contains(gasto.IdCuenta)
                                     select gasto;

                // Same group match as the open lines but without the account filter; the three
                // total queries below pick their own accounts from this set.
                var gastosGrupos = from gasto in asientosGasto
                                   where
                                       movsPorGrupo.Any(
                                           mp =>
                                               mp.idMovimiento == gasto.IdMovimiento && mp.nroLinea == gasto.IdReferenciaFila
                                              )
                                   select gasto;

                // One line per account. Importe, ImporteSinIva and Centavos are summed, while the
                // other fields come from the group's first line. Example: two lines of account 40
                // for 100 and 50 give one line with Importe 150, SubCuenta and IdSubRubro 40, and
                // NombreProveedor "40".
                var totalesPorCuenta = from gasto in gastosGrupos
                                       where ctasAgruparPorCuenta.Contains(gasto.IdCuenta)
                                       group gasto by gasto.IdCuenta into g
                                       select new LineaGastos {
                                           IdMovimiento = 0,
                                           IdGasto = g.First().IdImporte,
                                           IdProveedor = 0,
                                           NombreProveedor = g.Key.ToString(),
                                           IdCuenta = g.Key,
                                           IdUnidadOperativa = g.First().IdUnidadOperativa,
                                           IdConsorcio = g.First().IdConsorcio,
                                           Periodo = g.First().Periodo,
                                           SubCuenta = g.Key,
                                           Rubro = g.First().Rubro,
                                           Subrubro = g.First().Subrubro,
                                           NumeroFactura = g.First().NumeroFactura,
                                           Fecha = g.First().Fecha,
                                           CbteAFIP = g.Select(c => c.CbteAFIP).FirstOrDefault(),
                                           Observaciones = g.First().Observaciones,
                                           Descripcion = g.First().Subrubro,
                                           Importe = g.Sum(c => c.Importe),
                                           ImporteSinIva = g.Sum(c => c.ImporteSinIva),
                                           Tipo = g.First().Tipo,
                                           IdSubRubro = g.Key,
                                           Seccion = g.First().Seccion,
                                           IdRubro = g.First().IdRubro,
                                           Orden = g.First().Orden,
                                           itemOrden = g.First().itemOrden,
                                           Fila = 1,
                                           Exenta = false,
                                           Centavos = g.Sum(c => c.Centavos),
                                           Nivel = 1,
                                           Categoria = 2
                                       };

                // One line per supplier across all accounts in the supplier list, so a supplier
                // with lines in two such accounts gets a single total, and IdCuenta comes from its
                // first line. Lines with no supplier share the key -1 and are totalled together.
                var totalesPorProveedor = from gasto in gastosGrupos
                                          where ctasAgruparPorProveedor.Contains(gasto.IdCuenta)
                                          group gasto by gasto.IdProveedor into g
                                          select new LineaGastos {
                                              IdMovimiento = 0,
                                              IdGasto = g.First().IdImporte,
                                              IdProveedor = g.Key,
                                              NombreProveedor = g.First().NombreProveedor,
                                              IdCuenta = g.First().IdCuenta,
                                              IdUnidadOperativa = g.First().IdUnidadOperativa,
                                              IdConsorcio = g.First().IdConsorcio,
                                              Periodo = g.First().Periodo,
                                              SubCuenta = g.First().SubCuenta,
                                              Rubro = g.First().Rubro,
                                              Subrubro = g.First().Subrubro,
                                              NumeroFactura = g.First().NumeroFactura,
                                              Fecha = g.First().Fecha,
                                              CbteAFIP = g.Select(c => c.CbteAFIP).FirstOrDefault(),
                                              Observaciones = g.First().Observaciones,
                                              Descripcion = g.First().NombreProveedor,
                                              Importe = g.Sum(c => c.Importe),
                                              ImporteSinIva = g.Sum(c => c.ImporteSinIva),
                                              Tipo = g.First().Tipo,
                                              IdSubRubro = g.First().IdSubRubro,
                                              Seccion = g.First().Seccion,
                                              IdRubro = g.First().IdRubro,
                                              Orden = g.First().Orden,
                                              itemOrden = g.First().itemOrden,
                                              Fila = 1,
                                              Exenta = false,
                                              Centavos = g.Sum(c => c.Centavos),
                                              Nivel = 1,
                                              Categoria = 3
                                          };


                // One line per distinct account and supplier pair. Example: supplier 7 with lines
                // for 30 and 20 in account 40 and 10 in account 41 gives two lines, 50 and 10.
                var totalesPorAmbas = from gasto in gastosGrupos
                                      where ctasAgruparAmbas.Contains(gasto.IdCuenta)
                                      group gasto by new { gasto.IdCuenta, gasto.IdProveedor} into g
                                      select new LineaGastos {
                                          IdMovimiento = 0,
                                          IdGasto = g.First().IdImporte,
                                          IdProveedor = g.Key.IdProveedor,
                                          NombreProveedor = g.First().NombreProveedor,
                                          IdCuenta = g.Key.IdCuenta,
                                          IdUnidadOperativa = g.First().IdUnidadOperativa,
                                          IdConsorcio = g.First().IdConsorcio,
                                          Periodo = g.First().Periodo,
                                          SubCuenta = g.First().SubCuenta,
                                          Rubro = g.First().Rubro,
                                          Subrubro = g.First().Subrubro,
                                          NumeroFactura = g.First().NumeroFactura,
                                          Fecha = g.First().Fecha,
                                          CbteAFIP = g.Select(c => c.CbteAFIP).FirstOrDefault(),
                                          Observaciones = g.First().Observaciones,
                                          Descripcion = g.First().NombreProveedor,
                                          Importe = g.Sum(c => c.Importe),
                                          ImporteSinIva = g.Sum(c => c.ImporteSinIva),
                                          Tipo = g.First().Tipo,
                                          IdSubRubro = g.First().IdSubRubro,
                                          Seccion = g.First().Seccion,
                                          IdRubro = g.First().IdRubro,
                                          Orden = g.First().Orden,
                                          itemOrden = g.First().itemOrden,
                                          Fila = 1,
                                          Exenta = false,
                                          Centavos = g.Sum(c => c.Centavos),
                                          Nivel = 1,
                                          Categoria = 4
                                      };

                #region Union
                // Union drops any items that the default equality comparer of LineaGastos treats
                // as equal. Totals set Exenta to false, so they always pass the filter that
                // follows.
                var unionTodosLosAsientos =
                    gastosAbiertos.Union(totalesPorCuenta)
                        .Union(totalesPorProveedor)
                        .Union(totalesPorAmbas)
                        .ToList();
                #endregion

                // The flag is set on the line objects themselves before the filtered list is
                // returned.
                return unionTodosLosAsientos
                    .Where(gasto => !gasto.Exenta)
                    .Select(gasto => {
	                    gasto.LG_MOSTRAR_CBTE_PROPIO = ctasMostrarNroCbte.Contains(gasto.IdCuenta);
	                    return gasto;
                    	}).ToList(); // Que ya me lo traiga filtrado.
            }
            else
            {
                // Without group entries no totals are built, and every non-exempt detail line of
                // any movement type is returned as is.
                return queryAsientos
                    .Where(gasto => !gasto.Exenta)
                    .Select(gasto => {
	                    gasto.LG_MOSTRAR_CBTE_PROPIO = ctasMostrarNroCbte.Contains(gasto.IdCuenta);
	                    return gasto;
                    	}).ToList();
            }
        }
        
        /// <summary>
        /// Opens a context for the schema and disposes it after the lines are loaded into a list.
        /// </summary>
        public IList<LineaGastos> CargarGastosConsorcio(String schema, Int32 idConsorcio, String idPeriodo)
        {
            using(var contexto = Modelo.ObtenerContexto(schema))
            {
                return CargarGastosConsorcioEnContexto(contexto, schema, idConsorcio, idPeriodo);
            }
        }
        
        /// <summary>
        /// Arma una cadena con el Subrubro.Proveedor, Número de factura, Unidad Operativa y Descripción en el orden que corresponde.
        /// </summary>
        private String Formatear(String subrubro, String proveedor, String numero, String unidad, String descripcion)
        {
            // Joins the parts with ", " and puts "; " before the description, then ends with ".".
            // Example: ("Limpieza", "Prov", "0001", "UF 3", "Pago") gives "Limpieza, Prov, 0001,
            // UF 3; Pago." Empty parts get no separator of their own.
            var str = subrubro;
            if (!String.IsNullOrEmpty(subrubro)) str += ", ";
            str += proveedor;
            if (!String.IsNullOrEmpty(proveedor) && !str.Trim().EndsWith(",")) str += ", ";
            str += numero;
            if (!String.IsNullOrEmpty(numero) && !str.Trim().EndsWith(","))
                str += ", ";

            str += unidad;

            // When unidad is empty, the string ends in a dangling comma. It is trimmed and the
            // comma is removed, but only for strings longer than two characters. Example:
            // "Limpieza, Prov, 0001, " becomes "Limpieza, Prov, 0001".
            if (str.Trim().EndsWith(","))
            {
                str = str.Trim();
                if (str.Length > 2) str = str.Remove(str.Length - 1);
            }

            if (!String.IsNullOrEmpty(unidad) && !str.Trim().EndsWith(";"))
                str += "; ";

            if (String.IsNullOrEmpty(str) && !str.Trim().EndsWith(";"))
                str += "; ";

            // With no unidad, the "; " separator is added here instead. The second example with
            // empty unidad thus ends as "Limpieza, Prov, 0001; Pago".
            str += String.IsNullOrEmpty(unidad) ? "; " + descripcion : descripcion;

            // With an empty description, the else branch trims, drops the last character (the ";"
            // left by "; ") and appends "." instead. Example: "UF 3; " becomes "UF 3.".
            if (!String.IsNullOrEmpty(descripcion) && !str.Trim().EndsWith(",") && !str.Trim().EndsWith(";") &&
                !str.Trim().EndsWith("."))
            {
                str += ".";
            }
            else
            {
                str = str.Trim();
                if (str.Length > 2) str = str.Remove(str.Length - 1);
                str += ".";
            }

            return str;
        }

        public IList<TRepRecibosPreimpresos> CargarRecibosPreimpresos(String schema, Int32 idConsorcio, String idPeriodo)
        {
	        // Sets the invariant culture on the current thread, where it stays after the method
	        // returns, so culture-dependent formatting and parsing that runs later on that thread
	        // also use it.
	        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            using(var contexto = Modelo.ObtenerContexto(schema))
            {
                var argumentos = new Dictionary<String, object> { { "consorcio", idConsorcio }, { "periodo", idPeriodo } };
                // Calls the database function rep_recibos_preimpresos with named consorcio and
                // periodo arguments, expecting many rows of many columns; ToList loads them before
                // the context is disposed.
                var result = Modelo.EjecutarFuncion<TRepRecibosPreimpresos>(contexto, "rep_recibos_preimpresos", argumentos, singleColumn: false, singleRow: false);

                return result.ToList();
            }
        }

        public IList<TBalanceConsorcio> CargarBalanceConsorcio(String schema, Int32 idConsorcio, String idPeriodo)
        {
	        // Same culture setting as in CargarRecibosPreimpresos, with the same lasting effect on
	        // the thread.
	        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            using(var contexto = Modelo.ObtenerContexto(schema))
            {
                var argumentos = new Dictionary<String, object> { { "consorcio", idConsorcio }, { "periodo", idPeriodo } };
                // Calls the BalanceConsorcio database function with the same two named arguments
                // and loads every row before disposal.
                var result = Modelo.EjecutarFuncion<TBalanceConsorcio>(contexto, "BalanceConsorcio", argumentos, singleColumn: false, singleRow: false);

                return result.ToList();
            }
        }

        public IList<String> RolesForUser(String username)
        {
            // Opens and disposes a context for the adminglobal schema without using it, and always
            // returns null.
            using (Modelo.ObtenerContexto("adminglobal"))
            {
				return null;
            }
        }

        public Boolean IsUserInRole(String username, String rolename)
        {
            // Opens and disposes a context for the adminglobal schema without using it, and always
            // returns false.
            using(Modelo.ObtenerContexto("adminglobal"))
            {
				return false;
            }
        }

        #region Rubros
        public liquida_rubros CargarRubro(String schema, Int32 id)
        {
            using(var contexto = Modelo.ObtenerContexto(schema))
            {
                // Returns null when no rubro has this id.
                return contexto.liquida_rubros.FirstOrDefault(r => r.CD_LIQUIDA_RUBRO == id);
            }
        }

        public IList<liquida_rubros> ListadoRubros(String schema, Int32 idConsorcio)
        {
            using(var contexto = Modelo.ObtenerContexto(schema))
            {
                // The rows come back ordered by section. The SQL text has no placeholder, so the
                // consortium id passed as an argument does not filter the result.
                return Modelo.EjecutarConsulta<liquida_rubros>(contexto, "SELECT * FROM liquida_rubros ORDER BY \"CD_LIQUIDA_SECCION\";", new object[] { idConsorcio }, true, true).ToList();
            }
        }

        public Int32? GuardarRubro(String schema, liquida_rubros rubro)
        {
            using(var contexto = Modelo.ObtenerContexto(schema))
            {
                try
                {
                    // A positive id means update: the stored row is loaded and all of its current
                    // values are overwritten by those of the given object. If no row has that id,
                    // the exception raised is logged and null is returned.
                    if (rubro.CD_LIQUIDA_RUBRO > 0)
                    {
                        var rubroDB = contexto.liquida_rubros.SingleOrDefault(r => r.CD_LIQUIDA_RUBRO == rubro.CD_LIQUIDA_RUBRO);
                        contexto.Entry(rubroDB).CurrentValues.SetValues(rubro);
                    }
                    else
                    {
                        // New rubros without a section go after the current last one. Example: a
                        // highest section of 7 gives 8; an empty table gives a null maximum, read
                        // as 0, and so 1.
                        if (!rubro.CD_LIQUIDA_SECCION.HasValue || rubro.CD_LIQUIDA_SECCION.Value == 0)
                        {
                            var ultimoOrden = contexto.liquida_rubros.Max(r => r.CD_LIQUIDA_SECCION).GetValueOrDefault();
                            rubro.CD_LIQUIDA_SECCION = (Int16)(ultimoOrden + 1);
                        }
                        contexto.liquida_rubros.Add(rubro);
                    }

                    // For an insert, the returned id is the value the key holds after SaveChanges.
                    contexto.SaveChanges();
                    return rubro.CD_LIQUIDA_RUBRO;
                }
                catch (Exception e)
                {
                    // Any exception from lookup, copy or save is logged and reported to the caller
                    // as null instead of being thrown.
                    LogException(e);
                    return null;
                }
            }
        }

        public Boolean? GuardarRubros(String schema, IList<liquida_rubros> rubros)
        {
            using(var contexto = Modelo.ObtenerContexto(schema))
            {
                var borrar =
                    contexto.liquida_rubros.WhereIn(r => r.CD_LIQUIDA_RUBRO, rubros.Select(ru => ru.CD_LIQUIDA_RUBRO));

                #region Update/Insert de los enviados
                // Each rubro sent with an id is attached and saved as an update of the existing
                // row with that key; one without (0) is inserted.
                foreach (var rubro in rubros)
                    contexto.Entry(rubro).State = rubro.CD_LIQUIDA_RUBRO > 0 ? System.Data.Entity.EntityState.Modified : System.Data.Entity.EntityState.Added;
                #endregion

                // There is no catch here, so save failures reach the caller; an empty list saves
                // nothing and still returns true.
                contexto.SaveChanges();
                return true;
            }
        }

        #endregion
        #endregion

        public IList<saldos_grupos> CargarSaldosGrupos(String schema, Int32 idConsorcio, String idPeriodo)
        {
            using(var contexto = Modelo.ObtenerContexto(schema))
            {
                // Returns the stored group balances for exactly this consortium and period,
                // possibly an empty list.
                return  contexto.saldos_grupos.Where(s => s.idConsorcio== idConsorcio && s.idPeriodo == idPeriodo).ToList();
            }
        }

        public async Task<IList<LineaRedondeo>> CargarSaldosGruposParaAjuste(String schema, Int32 idConsorcio)
        {
            using(var contexto = Modelo.ObtenerContexto(schema))
            {
				// Annulled groups are loaded too, ordered by NO_ORDEN, so the output keeps that
				// order. An annulled group still appears if the procedure returned data for it.
				var grupos = contexto.liquida_grupos.Where(g => g.CD_CONSORCIO == idConsorcio).OrderBy(g => g.NO_ORDEN).ToList();

				// Requires a period marked in course for the consortium; without one,
				// FirstOrDefault yields null and reading its periodo throws.
				var periodoActual = contexto.periodos.FirstOrDefault(per => per.idConsorcio == idConsorcio && per.enCurso == true).periodo;

				// The stored procedure receives the consortium id and the current period as
				// id_consorcio and id_periodo.
				var dbCommand = Modelo.CreateStoreCommand(
                    contexto,
					"entradas_salidas_grupos_periodo",
                    CommandType.StoredProcedure
                    );
				
				DbParameter idConsorcioParam = dbCommand.CreateParameter();
				idConsorcioParam.DbType = DbType.Int32;
                idConsorcioParam.ParameterName = "id_consorcio";
                idConsorcioParam.Value = idConsorcio;
				dbCommand.Parameters.Add(idConsorcioParam);
                
				DbParameter idPeriodoParam = dbCommand.CreateParameter();
				idPeriodoParam.DbType = DbType.String;
                idPeriodoParam.ParameterName = "id_periodo";
                idPeriodoParam.Value = periodoActual;
				dbCommand.Parameters.Add(idPeriodoParam);

				// The connection is opened by hand here, and the finally block below closes it
				// even when the procedure or the materialization throws.
				dbCommand.Connection.Open ();
				try {
					// The procedure only reads, and runs at read-uncommitted isolation inside a
					// transaction that is committed once the lines are built.
					using(var tx = dbCommand.Connection.BeginTransaction(IsolationLevel.ReadUncommitted)) {
						List<EntradasSalidasGrupo> saldosResult;
						// The reader is fully materialized and disposed before the loop, so the
						// loop works only on the in-memory results.
						using (var reader = await Modelo.EjecutarReader(dbCommand, dbCommand.Connection, tx))
						{
							saldosResult = reader.Materialize<EntradasSalidasGrupo>().ToList();
						}						
						
		                var saldosPorGrupos = new List<LineaRedondeo>();
	
						// When the procedure returns nothing and no group is active, the method
						// returns an empty list.
						if(saldosResult.Count > 0 || grupos.Count(g => !g.LG_ANULADO) > 0)
						{
		                    foreach (var grupo in grupos)
		                    {
			                    var grupoCalculado = saldosResult.FirstOrDefault(s => s.id == grupo.id);
			                    
			                    // An annulled group is skipped only when the procedure has no row
			                    // for it.
			                    if(grupoCalculado == null && grupo.LG_ANULADO)
			                    	continue;
		                    
			                    // Balance is initial plus inflows minus outflows; example: 1000 +
			                    // 250 - 400 = 850. A group with no procedure row gets 0.
			                    // SaldoPrevio and SaldoFinal start equal.
			                    Decimal saldo = grupoCalculado != null ? grupoCalculado.saldo_inicial + grupoCalculado.entradas - grupoCalculado.salidas :
			                                     Decimal.Zero;
			                    
		                        saldosPorGrupos.Add(
		                            new LineaRedondeo {
			                            IdUnidad = grupo.id.ToString(),
		                                NombreUnidad = grupo.DS_LIQUIDA_GRUPO,
		                                SaldoPrevio = saldo,
		                                SaldoFinal = saldo
		                            });
		                    }
						}
						
						// Commit comes before return, so the transaction is ended before the
						// connection is closed in finally.
						tx.Commit();

						return saldosPorGrupos;
					}
				}finally{
					// Closes only a connection still open, since the finally block runs on both
					// the normal path and the error path.
					if(dbCommand.Connection.State == ConnectionState.Open)
						dbCommand.Connection.Close ();
				}						
            }            
        }
        
    }
}
