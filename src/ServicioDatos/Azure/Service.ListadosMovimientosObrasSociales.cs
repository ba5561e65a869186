/*
 * Reads movement reports, period notes, obras_sociales records and payment orders from the
 * database picked by the schema argument, and writes notes and obras_sociales records back. Every
 * method opens its own context through Modelo.ObtenerContexto(schema) and disposes it before
 * returning, so returned entities outlive the context that loaded them. The report methods pack
 * their arguments into a named-parameter dictionary and hand it to Modelo.EjecutarFuncion with a
 * materializer that turns each row into a dictionary. ListadoMovimientosPorCuentaSinAnulados
 * filters the rows of ListadoMovimientosPorCuenta, and GuardarObrasSociales saves through
 * GuardarObraSocial one item at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ModeloDatos;
using ModeloDatos.Tipos;
using Microsoft.Data.Extensions;
using System.Linq.Expressions;
using System.Data.Entity.Core;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using System.Data.Entity;
using NLog;
using Newtonsoft.Json;
using ServicioDatos.Azure.Code;
using System.ServiceModel.Activation;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        /// <summary>
        /// Passes the user under the key "idUsuario" and the consortium under "consorcio"; the
        /// dates and origin go through unchanged, nulls included.
        /// </summary>
        public IList<IDictionary<string, object>> ListadoMovimientosPorConsorcio(string schema, string idPeriodo, string fechaDesde, string fechaHasta, string cdValor, int tipoMov, string paramSort, string origenMov, int idUsuario, int idConsorcio)
        {
            Dictionary<string, object> parametros = new Dictionary<string, object>
            {
                { "paramPeriodo", idPeriodo },
                { "fechaDesde", fechaDesde },
                { "fechaHasta", fechaHasta },
                { "cdValor", cdValor },
                { "tipoMov", tipoMov },
                { "paramSort", paramSort },
                { "origenMov", origenMov },
                { "idUsuario", idUsuario },
                { "consorcio", idConsorcio }
            };

            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                // ToList enumerates the rows while the context is still open, so the caller gets a
                // finished list that does not depend on the disposed context.
                return Modelo.EjecutarFuncion(context, "select_reporte_consorcio", parametros, true, false, new Materializer<IDictionary<string, object>>(r => FuncMaterializeIDictionary(r)), false).ToList();
            }
        }

        /// <summary>
        /// Same filters as ListadoMovimientosPorConsorcio plus the anulados and usarFechaAlt flags,
        /// but the user goes under the key "usuario" instead of "idUsuario", and it calls a
        /// different function with a different fifth argument.
        /// </summary>
        public IList<IDictionary<string, object>> MovimientosPorConsorcioDetallado(string schema, string idPeriodo, string fechaDesde, string fechaHasta, string cdValor, int tipoMov, string paramSort, string origenMov, int idUsuario, int idConsorcio, bool anulados, bool fechaAlt)
        {
            Dictionary<string, object> parametros = new Dictionary<string, object>
            {
                { "paramPeriodo", idPeriodo },
                { "fechaDesde", fechaDesde },
                { "fechaHasta", fechaHasta },
                { "cdValor", cdValor },
                { "tipoMov", tipoMov },
                { "paramSort", paramSort },
                { "origenMov", origenMov },
                { "usuario", idUsuario },
                { "consorcio", idConsorcio },
                { "anulados", anulados },
                { "usarFechaAlt", fechaAlt }
            };

            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                return Modelo.EjecutarFuncion(context, "select_reporte_consorcio_detallado", parametros, true, true, new Materializer<IDictionary<string, object>>(r => FuncMaterializeIDictionary(r)), false).ToList();
            }
        }

        public IList<IDictionary<string, object>> ListadoMovimientosPorCuenta(string schema, string idPeriodo, string idPeriodoHasta, string fechaDesde, string fechaHasta, string cdValor, int tipoMov, string paramSort, string origenMov, int idUsuario, int idCuenta, int idCaja)
        {
            // Unlike the consortium reports, null dates and a null origin are sent as empty
            // strings here.
            Dictionary<string, object> parametros = new Dictionary<string, object>
            {
                { "paramPeriodo", idPeriodo },
                { "paramPeriodoHasta", idPeriodoHasta },
                { "fechaDesde", fechaDesde ?? "" },
                { "fechaHasta", fechaHasta ?? "" },
                { "cdValor", cdValor },
                { "tipoMov", tipoMov },
                { "paramSort", paramSort },
                { "origenMov", origenMov ?? "" },
                { "idUsuario", idUsuario },
                { "idCuenta", idCuenta },
                { "id_caja", idCaja }
            };

            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                // An idCuenta of -2 reinterprets idCaja as a consortium id: bank accounts whose
                // CD_CONSORCIO_ASOCIADO equals idCaja are looked up, and id_caja itself is sent as
                // -1.
                if (idCuenta == -2)
                {
                    parametros["id_caja"] = -1;

                    //ya que es un periodo con cero movimientos en la caja buscamos si hay cuentas asociadas a esa caja
                    List<int> cuentas = context.Database.SqlQuery<int>(
                        "SELECT \"CD_BANCO_CUENTA\" FROM bancos_cuentas " +
                        "WHERE \"CD_CONSORCIO_ASOCIADO\" = {0}", idCaja).ToList();

                    // ToList never yields null, so only the count decides which branch runs.
                    if (cuentas != null && cuentas.Count > 0)
                    {
                        // The query has no ORDER BY, so with accounts 12 and 15 returned,
                        // whichever the database lists first becomes the account queried.
                        idCuenta = cuentas.First();

                        // With an account found, a Cuenta movement type is widened to -1; the
                        // dictionary holds the value copied at construction, so it must be
                        // overwritten explicitly.
                        if (tipoMov == (int)ModeloDatos.Enums.TipoMovimiento.Cuenta)
                        {
                            tipoMov = -1;
                            parametros["tipoMov"] = tipoMov;
                        }
                    }
                    else
                    {
                        // With no associated account, a Caja request returns null instead of a
                        // list, and any other type falls back to idCuenta -1.
                        if (tipoMov == (int)ModeloDatos.Enums.TipoMovimiento.Caja)
                        {
                            // Si no hay cuentas. No se deberia mostrar el total de pesos
                            return null;
                        }
                        else
                        {
                            idCuenta = -1;
                        }
                    }

                    // The dictionary captured the original -2, so the resolved account id has to
                    // be written back before the query runs.
                    parametros["idCuenta"] = idCuenta;
                }

                // Runs with the possibly rewritten idCuenta, id_caja and tipoMov values.
                return Modelo.EjecutarFuncion(context, "movimientos_por_cuenta_2", parametros, true, true, new Materializer<IDictionary<string, object>>(r => FuncMaterializeIDictionary(r)), false).ToList();
            }
        }


        public async Task<IList<IDictionary<string, object>>> ListadoMovimientosPorCuentaSinAnulados(string schema, string idPeriodo, string idPeriodoHasta, string fechaDesde, string fechaHasta, string cdValor, int tipoMov, string paramSort, string origenMov, int idUsuario, int idCuenta, int idCaja)
        {
            // The synchronous query runs on a thread-pool thread; a null result from the box
            // lookup gives an empty list.
            return await Task.Run(() =>
            {
                var lstResult = ListadoMovimientosPorCuenta(schema, idPeriodo, idPeriodoHasta, fechaDesde, fechaHasta, 
                cdValor, tipoMov, paramSort, origenMov, idUsuario, idCuenta, idCaja);

                // A row is kept only when its "anulado" entry is present, non-null and parses as
                // false, and its "movimiento_anulado" entry is null; bool.Parse requires the
                // anulado value to print as True or False, in any letter case.
                return (lstResult ?? new List<IDictionary<string, object>>()).Where(e => e.ContainsKey("anulado") && e["anulado"] != null && bool.Parse(e["anulado"].ToString()) == false && e["movimiento_anulado"] == null).ToList();
            });
        }


        public string MinPeriodoCaja(string schema)
        {
            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                // min over the text form compares periods as strings; on an empty table the
                // aggregate still returns one row holding NULL, so First succeeds and the method
                // returns null.
                return context.Database.SqlQuery<string>("SELECT min(periodos.periodo::text) FROM periodos", null, true).First();
            }
        }


        /// <summary>
        /// Loads the saved group assignments for a consortium and period; for the Periodo type it
        /// merges them with the period's current movements, for any other type the stored rows come
        /// back unchanged. New assignments are only added to the returned list: they are not
        /// attached to the context and nothing is saved here.
        /// </summary>
        public IList<movimientos_por_grupo> CargarMovimientosPorGrupo(string schema, int idConsorcio, string idPeriodo, int tipo)
        {
            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                //carga lo previamente guardado en la base
                var movimientosGrupo = context.movimientos_por_grupo.Where(m => m.idConsorcio == idConsorcio && m.idPeriodo == idPeriodo && m.tipo == tipo).ToList();

                if (tipo == (int)ModeloDatos.Enums.tipoGrupoMovimiento.Periodo) //periodos
                {
                    // The period is expected to exist; its apertura is read on the next line
                    // without a null check.
                    var per = context.periodos.FirstOrDefault(p => p.idConsorcio == idConsorcio && p.periodo == idPeriodo);

                    // The movements are taken from the period's opening to now when it is open, or
                    // to its closing date when closed, falling back to now if that date is
                    // missing.
                    var detalles = ObtenerMovimientosVarios(schema, (int)ModeloDatos.Enums.Reportes.PanelControlGastos, idConsorcio, null, -1, per.apertura, !per.cerrado ? DateTime.Now : (per.cierre ?? DateTime.Now));

                    var grupos = context.liquida_grupos.Where(g => g.CD_CONSORCIO == idConsorcio);

                    // With no detail movements the saved rows are returned unpruned; otherwise the
                    // last pass keeps a row when its movement id and its line number each appear
                    // somewhere among the details, checked separately, so with details (10,1) and
                    // (11,3) a saved row (10,3) survives.
                    if (detalles != null && detalles.Count > 0)
                    {
                        foreach (var d in detalles)
                        {
                            if (d.Anulado == false)
                            {
                                //por cada grupo agrega al listado de retorno los movimientos de este periodo del detalle list
                                foreach (var g in grupos)
                                {
                                    //si no existe en el listado de retorno lo agrega
                                    bool existe = false;

                                    // A pair of detail and group counts as assigned when a row
                                    // matches on movement id, line number and group id together.
                                    foreach (var lr in movimientosGrupo)
                                    {
                                        if (lr.idMovimiento == d.IdMovimiento && lr.nroLinea == d.Linea && lr.idGrupo == g.id)
                                        {
                                            existe = true;
                                        }
                                    }

                                    if (!existe)
                                    {
                                        // Only principal groups receive new rows; for a movement
                                        // with principal group A and non-principal group B, only
                                        // an A row is created, carrying the detail's amount.
                                        if (g.principal.GetValueOrDefault())
                                        {
                                            movimientos_por_grupo m = new movimientos_por_grupo
                                            {
                                                idConsorcio = idConsorcio,
                                                idGrupo = g.id,
                                                idMovimiento = d.IdMovimiento,
                                                nroLinea = d.Linea,
                                                idPeriodo = idPeriodo,
                                                importe = d.Importe,
                                                tipo = (short)ModeloDatos.Enums.tipoGrupoMovimiento.Periodo
                                            };

                                            movimientosGrupo.Add(m);
                                        }
                                    }
                                }
                            } //anulados
                            else
                            {
                                // For an annulled movement only the first saved row with that
                                // movement and line is removed, whichever group it belongs to; if
                                // none matches, Remove gets null and removes nothing.
                                movimientosGrupo.Remove(movimientosGrupo.FirstOrDefault(m => m.idMovimiento == d.IdMovimiento && m.nroLinea == d.Linea));
                            }
                        }

                        //quita los movimientos que no están en el listado de detalles por si se borraron y seguian en la base de datos
                        movimientosGrupo = movimientosGrupo.Where(m => detalles.Select(d => d.IdMovimiento).Contains(m.idMovimiento) && detalles.Select(d => d.Linea).Contains(m.nroLinea)).ToList();
                    }
                }

                // The list mixes rows loaded from the database with newly built ones, all returned
                // after the context is disposed.
                return movimientosGrupo;
            }
        }

        /// <summary>
        /// Builds one combo item per period of the consortium, labelled with the period and, when
        /// its note has a title or text, a short summary of that note.
        /// </summary>
        public IList<ComboItemStr> ObtenerPeriodosNotas(string schema, int idConsorcio)
        {
            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                var perlist = context.periodos.Where(p => p.idConsorcio == idConsorcio).ToList();
                var notaslist = context.notas_periodo.Where(n => n.consorcio == idConsorcio).ToList();
                List<ComboItemStr> lstRetorno = new List<ComboItemStr>();

                foreach (var peri in perlist)
                {
                    var nota = notaslist.FirstOrDefault(n => n.periodo == peri.periodo);

                    ComboItemStr c = new ComboItemStr
                    {
                        ID = peri.periodo,
                        Nombre = peri.periodo,
                        Activo = false
                    };

                    if (nota != null)
                    {
                        // A note with only whitespace in both title and text leaves the item
                        // inactive and the label as the bare period.
                        if (!string.IsNullOrWhiteSpace(nota.ExtraData?.Nota?.Titulo) || !string.IsNullOrWhiteSpace(nota.ExtraData?.Nota?.Texto))
                        {
                            c.Activo = true;

                            // The title is preferred; the text is used only when the title is
                            // blank.
                            if (!string.IsNullOrWhiteSpace(nota.ExtraData?.Nota?.Titulo))
                            {
                                c.Nombre += " - " + nota.ExtraData.Nota.Titulo;
                            }
                            else
                            {
                                // Newlines become spaces before trimming, so a multi-line note
                                // reads as one line in the label.
                                var txt = nota.ExtraData.Nota.Texto.Replace("\n", " ").Trim();

                                // Example: for an 80-character text whose last delimiter at or
                                // before index 50 is a space at index 47, the text is cut to its
                                // first 47 characters; with no delimiter past index 0 the cut
                                // falls at 50 characters.
                                if (txt.Length > 50)
                                {
                                    char[] delim = { ' ', '.', ',', ';', ':' };

                                    //busca el espacio mas proximo
                                    int corte = txt.LastIndexOfAny(delim, 50);
                                    txt = txt.Substring(0, corte > 0 ? corte : 50);

                                    // Trailing delimiters left after the cut are stripped one at a
                                    // time before the ellipsis is appended, so the label never
                                    // ends in ", ..." or similar.
                                    while (delim.Contains(txt.Last()))
                                    {
                                        txt = txt.Substring(0, txt.LastIndexOfAny(delim));
                                    }

                                    txt += "...";
                                }

                                c.Nombre += " - " + txt;
                            }
                        }
                    }

                    lstRetorno.Add(c);
                }

                // Ordered by the period text in descending string order.
                return lstRetorno.OrderByDescending(c => c.ID).ToList();
            }
        }

        /// <summary>
        /// Saves a new current note for a period and keeps the previous one in Historial, so
        /// earlier notes are never overwritten. Any exception, including one from SaveChanges, is
        /// swallowed and reported only as false.
        /// </summary>
        public bool GuardarNotaPeriodo(string schema, int idConsorcio, string periodo, NotaTemporal nota)
        {
            try
            {
                using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
                {
                    notas_periodo np = context.notas_periodo.FirstOrDefault(n => n.consorcio == idConsorcio && n.periodo == periodo);
                    DataNotasPeriodo dnp = null;

                    // A period without a record gets a new one with an empty history, since there
                    // is no earlier note to archive.
                    if (np == null)
                    {
                        np = new notas_periodo
                        {
                            consorcio = idConsorcio,
                            periodo = periodo,
                        };

                        context.notas_periodo.Add(np);

                        dnp = new DataNotasPeriodo
                        {
                            Historial = new List<NotaTemporal>()
                        };
                    }
                    else if (np.ExtraData?.Nota != null)
                    {
                        // The current note is pushed into the history before the new one replaces
                        // it, so each save grows Historial by one entry.
                        dnp = np.ExtraData;
                        dnp.Historial.Add(dnp.Nota); //lo saca de la variable Nota y lo guarda en el historial
                    }
                    else
                    {
                        // A stored record without extra data or without a current note keeps its
                        // history, if any, and takes the incoming note.
                        dnp = np.ExtraData ?? new DataNotasPeriodo();
                        dnp.Historial = dnp.Historial ?? new List<NotaTemporal>();
                    }

                    dnp.Nota = nota; //guarda la nueva nota
                    // ExtraData is reassigned even when dnp is the object already stored there.
                    np.ExtraData = dnp;

                    context.SaveChanges();

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public NotaTemporal CargarNotaPeriodo(string schema, int idConsorcio, string periodo)
        {
            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                NotaTemporal np = context.notas_periodo.FirstOrDefault(n => n.consorcio == idConsorcio && n.periodo == periodo)?.ExtraData?.Nota;

                // Callers always get a note object; a missing record or missing note yields an
                // empty NotaTemporal instead of null.
                return np != null ? np : new NotaTemporal();
            }
        }

        #region MetodosObrasSociales
        /// <summary>
        /// Returns only the records of this administration, without the -1 entries that
        /// ObrasSocialesCombo also includes.
        /// </summary>
        public IList<ModeloDatos.obras_sociales> ListadoObrasSociales(string schema, int idAdministracion)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                return context.obras_sociales.Where(os => os.id_administracion == idAdministracion).ToList();
            }
        }

        public ModeloDatos.obras_sociales CargarObraSocial(string schema, int id)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                return context.obras_sociales.FirstOrDefault(o => o.id == id);
            }
        }

        /// <summary>
        /// An id of -1 creates a record, any other id updates the existing one; the return value is
        /// the record's id after SaveChanges, or -1 when any step throws.
        /// </summary>
        public int GuardarObraSocial(string schema, int id, string sigla, string nombre, int idAdministracion, bool activa, int? id_afip)
        {
            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                try
                {
                    ModeloDatos.obras_sociales os;

                    if (id == -1)
                    {
                        os = new ModeloDatos.obras_sociales
                        {
                            id = -1,
                            activa = activa,
                            id_administracion = idAdministracion,
                            nombre = nombre,
                            sigla = sigla,
                            id_afip = id_afip
                        };

                        context.obras_sociales.Add(os);
                    }
                    else
                    {
                        // An unknown id leaves os null, and the exception from the next line is
                        // caught, returning -1.
                        os = context.obras_sociales.FirstOrDefault(o => o.id == id);
                        os.nombre = nombre;
                        os.sigla = sigla;
                        os.activa = activa;
                        os.id_afip = id_afip;

                        // Records stored with administration -1 keep that value, so they stay in
                        // every administration's combo and cannot be moved to one administration
                        // through this method.
                        if (os.id_administracion != -1)
                        {
                            os.id_administracion = idAdministracion;
                        }
                    }

                    context.SaveChanges();
                    return os.id;
                }
                catch
                {
                    return -1;
                }
            }
        }


        public IList<ModeloDatos.Tipos.ComboItem> ObrasSocialesCombo(string schema, int idAdministracion)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Lists active records of the given administration together with active records
                // whose administration is -1.
                return context.obras_sociales.Where(oSocial => (oSocial.id_administracion == idAdministracion || oSocial.id_administracion == -1) && oSocial.activa == true).
                    Select(obra => new ModeloDatos.Tipos.ComboItem { ID = obra.id, Nombre = obra.nombre }).ToList();
            }
        }

        /// <summary>
        /// Stops at the first failed save and returns false; earlier items stay saved because each
        /// GuardarObraSocial call commits in its own context. With three items where the second
        /// fails, the first is stored and the third is never tried.
        /// </summary>
        public bool GuardarObrasSociales(string schema, IList<ModeloDatos.obras_sociales> obrasSociales)
        {
            foreach (var o in obrasSociales)
            {
                if (GuardarObraSocial(schema, o.id, o.sigla, o.nombre, o.id_administracion, o.activa, o.id_afip) < 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true when the record is deleted, null when an active relation still points to
        /// it, and false when it does not exist or the delete throws.
        /// </summary>
        public bool? EliminarObraSocial(string schema, int id)
        {
            using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
            {
                var os = context.obras_sociales.FirstOrDefault(o => o.id == id);

                if (os == null)
                {
                    return false;
                }

                // Only active relations block the delete; inactive ones are not checked here.
                var relaciones = context.relaciones.FirstOrDefault(r => r.id_obra_social == id && r.activa == true);

                if (relaciones != null)
                {
                    return null;
                }

                try
                {
                    context.obras_sociales.Remove(os);
                    context.SaveChanges();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
        #endregion


        #region Métodos Ordenes de Pago
        // Ordenes de pago
        public IList<ordenes_comprobantes> OrdenPagoObtenerComprobantes(string schema, int idOrden)
        {
            // Returns every voucher linked to the order, or an empty list when there are none.
            using (var context = Modelo.ObtenerContexto(schema))
            {
                return context.ordenes_comprobantes.Where(o => o.id_orden == idOrden).ToList();
            }
        }

        public IList<ordenes_valores> OrdenPagoObtenerValores(string schema, int idOrden)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Returns every value line linked to the order, or an empty list when there are
                // none.
                return context.ordenes_valores.Where(o => o.id_orden == idOrden).ToList();
            }
        }

        public ordenes ObtenerOrdenPago(string schema, int idOrden)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Returns null when no order has this id.
                return context.ordenes.FirstOrDefault(o => o.id == idOrden);
            }
        }
        #endregion
    }
}
