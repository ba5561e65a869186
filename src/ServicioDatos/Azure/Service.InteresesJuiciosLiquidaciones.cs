/*
 * Reads and writes interest, lawsuit and liquidation records in the database schema passed to each
 * method. Each method opens its own context with Modelo.ObtenerContexto(schema) and disposes it
 * before returning, so calls share no state. A lawsuit is never updated in place: each save
 * appends a row with the same id and a higher linea, which CargarJuicios reads back as the latest
 * row and CargarHistorialJuicio as the full history. Liquidations are saved either from transfer
 * objects with positional detail lines or from entities with a duplicate-name check, and the
 * period list offers months to pick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Data.Entity;
using ModeloDatos;
using ModeloDatos.Tipos;
using NLog;
using ServicioDatos.Azure.Code;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        #region Intereses

        /// <summary>
        /// Deletes the interest charges of the period in progress whose balance still equals the
        /// charged interest, so only charges with nothing paid are removed. Returns false when the
        /// consortium has no period in progress, and true once the save succeeds.
        /// </summary>
        public bool RevertirIntereses(string schema, int idConsorcio)
        {
            using (ModeloDatosContext modelo = Modelo.ObtenerContexto(schema))
            {
                // Only the first period flagged in progress for the consortium is used to select
                // which interest rows are removed.
                var peri = modelo.periodos.FirstOrDefault(p => p.idConsorcio == idConsorcio && p.enCurso == true);
                if (peri == null)
                    return false;
                var intereses = modelo.intereses.Where(i => i.idConsorcio == idConsorcio && i.alPeriodo == peri.periodo && i.interes == i.saldo).ToList();
                if (intereses.Any())
                    modelo.intereses.RemoveRange(intereses);
                // SaveChanges runs even when nothing matched, so a consortium with a period in
                // progress but no unpaid interest still returns true.
                modelo.SaveChanges();
                return true;   
            }
        }

        #endregion

        #region Juicios

        /// <summary>
        /// Returns one row per lawsuit id, the one with the highest linea, which is the latest
        /// saved version. For example, rows for id 5 with linea 0, 1 and 2 yield only linea 2.
        /// Passing idConsorcio -1 skips the consortium filter, and activos false skips the activo
        /// filter.
        /// </summary>
        public IList<juicios> CargarJuicios(string schema, int idConsorcio, bool activos, int tipo)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                return (from j in contexto.juicios
                        where j.tipo == tipo &&
                              j.linea == (from jj in contexto.juicios where jj.id == j.id select jj.linea).Max()
                              && (idConsorcio != -1 ? j.id_consorcio == idConsorcio : true)
                              && (activos ? j.activo == true : true)
                        select j).ToList();
            }
        }

        /// <summary>
        /// Always inserts a new row. When id is -1 the row gets the next id, and the return value
        /// is that id. Otherwise the row keeps its id and gets linea + 1, and the return value is
        /// the new linea. For example, id 7 at linea 2 is stored as linea 3 and 3 is returned. Any
        /// failure returns -1.
        /// </summary>
        public int GuardarJuicio(string schema, juicios juicio)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                try
                {
                    int maxId = 0;
                    if (juicio.id == -1)
                    {
                        try
                        {
                            // On an empty table Max throws, and the catch below falls back to id
                            // 1.
                            maxId = contexto.juicios.Max(j => j.id) + 1;
                        }
                        catch (Exception)
                        {
                            maxId = 1;
                        }

                        juicio.id = maxId;
                    }
                    else
                    {
                        maxId = juicio.linea + 1;
                        juicio.linea = maxId;
                    }
                    juicio.alta = DateTime.Now;
                    contexto.juicios.Add(juicio);
                    contexto.SaveChanges();
                    return maxId;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Returns every stored version of the lawsuit, one row per linea, in whatever order the
        /// query yields.
        /// </summary>
        public IList<juicios> CargarHistorialJuicio(string schema, int idJuicio)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                return contexto.juicios.Where(j => j.id == idJuicio).ToList();
            }

        }

        #endregion

        #region Liquidaciones

        public bool GuardarLiquidacion(string schema, int idUsuario, TLiquidacion liquidacion,
            IList<TLiquidacionDetalle> detalles)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var liq = contexto.liquidacion.Include("liquidacion_detalle").FirstOrDefault(l => l.id == liquidacion.Id);
                if (liq == null)
                {
                    liq = new liquidacion()
                    {
                        id_usuario_carga = idUsuario,
                        id_administracion = liquidacion.IdAdministracion,
                        id_consorcio = contexto.relaciones.FirstOrDefault(r => r.id == liquidacion.IdRelacion).id_consorcio,
                        id_proveedor = liquidacion.IdProveedor,
                        id_relacion = liquidacion.IdRelacion,
                        periodo = liquidacion.Periodo,
                    };
                    contexto.liquidacion.Add(liq);
                }
                else
                {
                    contexto.Entry(liq).State = EntityState.Modified;
                }

                // A blank name or the placeholder "[Nueva]" is replaced by the period. This also
                // changes the caller's object.
                if (string.IsNullOrWhiteSpace(liquidacion.Nombre) || liquidacion.Nombre == "[Nueva]")
                {
                    liquidacion.Nombre = liquidacion.Periodo;
                }
                liq.horas_extra = liquidacion.HorasExtra;
                // These three fields are reset to zero on every save, whatever the stored values
                // were.
                liq.horas_extra_50 = 0;
                liq.horas_normales = 0;
                liq.porcentaje_descuentos = decimal.Zero;
                liq.total_bruto = liquidacion.TotalBruto;
                liq.total_descuentos = liquidacion.TotalDescuentos;
                liq.total_neto = liquidacion.TotalNeto;
                liq.nombre = liquidacion.Nombre;
				liq.comprobantes_generados = liquidacion.ComprobantesGenerados;
				liq.Data = liquidacion.Data;

                short linea = 0;
                foreach (var detalle in detalles)
                {
                    // The detail collection was loaded with Include above, so existing lines are
                    // found in memory by linea.
                    var det = liq.liquidacion_detalle.FirstOrDefault(d => d.linea == linea);
                    if (det == null)
                    {
                        det = new liquidacion_detalle() { linea = linea, liquidacion = liq };
                        liq.liquidacion_detalle.Add(det);
                    }

                    det.liquidacion = liq;
                    det.id_concepto = detalle.IdConcepto;
                    det.monto_bruto = detalle.MontoBruto;
                    det.monto_neto = detalle.MontoNeto;
                    det.nombre_concepto = detalle.NombreConcepto;
                    det.porcentaje_descuento = detalle.PorcentajeDescuento;
                    det.total_descuento = detalle.TotalDescuento;

                    linea++;
                }

                try
                {
                    contexto.SaveChanges();
                    return true;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Return codes: -2 when a new liquidation clashes with an existing one, -1 on any
        /// exception, otherwise the liquidation id after saving. Two liquidations clash when they
        /// match on administration, relation, provider, consortium and name but have different ids.
        /// </summary>
        public int GuardarLiquidacionConDetalles(string schema, int idUsuario, liquidacion liqui)
        {
            try
            {
                using (var contexto = Modelo.ObtenerContexto(schema))
                {
                    var existeLiquidacionSimilar = contexto.liquidacion.FirstOrDefault(l =>
                        l.id_administracion == liqui.id_administracion &&
                        l.id_relacion == liqui.id_relacion &&
                        l.id_proveedor == liqui.id_proveedor &&
                        l.id_consorcio == liqui.id_consorcio &&
                        l.nombre == liqui.nombre &&
                        l.id != liqui.id
                    );

                    // Only new liquidations (id of 0 or less) are rejected as duplicates. An edit
                    // that matches another record still proceeds.
                    if (liqui.id <= 0 && existeLiquidacionSimilar != null)
                    {
                        return -2;
                    }

                    if (liqui.id <= 0)
                    {
                        // Adding the parent also brings in its attached detail entities, so new
                        // details need no separate step in this branch.
                        contexto.liquidacion.Add(liqui);
                    }
                    else
                    {
                        if (existeLiquidacionSimilar != null)
                        {
                            contexto.liquidacion.Attach(existeLiquidacionSimilar);
                        }

                        var similares = contexto.liquidacion.Where(l =>
                            l.id_administracion == liqui.id_administracion &&
                            l.id_relacion == liqui.id_relacion &&
                            l.id_proveedor == liqui.id_proveedor &&
                            l.id_consorcio == liqui.id_consorcio &&
                            l.nombre == liqui.nombre &&
                            l.id != liqui.id
                        );

                        int count = 0;

                        if (similares != null)
                        {
                            count = similares.Count();
                        }

                        contexto.liquidacion.AttachAsModified<liquidacion>(liqui);
                    }

                    // agregar nuevos detalles, o actualizar los que se modificaron en el caso de las edicions
                    if (liqui.liquidacion_detalle != null)
                    {
                        // Details are classified by whether a stored row with the same
                        // id_liquidacion and linea exists. Stored lines missing from the incoming
                        // list are not removed.
                        var detallesExistentes = contexto.liquidacion_detalle.Where(l => l.id_liquidacion == liqui.id);

                        if (detallesExistentes != null && detallesExistentes.Count() > 0)
                        {
                            var maxDeBD = detallesExistentes.Max(d => d.linea);
                        }
                        else
                        {
                            var maxDeBD = liqui.liquidacion_detalle.Select(l => l.linea).DefaultIfEmpty().Max();
                        }

                        var detallesNuevos = new List<liquidacion_detalle>();
                        var detallesExistentesEnBd = new List<liquidacion_detalle>();

                        foreach (var detalle in liqui.liquidacion_detalle)
                        {
                            // This runs one database lookup per incoming detail.
                            var detalleEnBd = contexto.liquidacion_detalle.FirstOrDefault(d => d.id_liquidacion == liqui.id && d.linea == detalle.linea);

                            if (detalleEnBd != null)
                            {
                                detallesExistentesEnBd.Add(detalle);
                            }
                            else
                            {
                                detallesNuevos.Add(detalle);
                            }
                        }

                        foreach (var nuevo in detallesNuevos)
                        {
                            // For a new liquidation its details were already added with the
                            // parent, so only details of an existing liquidation are marked Added
                            // here.
                            if (liqui.id > 0)
                            {
                                contexto.Entry(nuevo).State = EntityState.Added;
                            }
                        }

                        foreach (var existente in detallesExistentesEnBd)
                        {
                            contexto.liquidacion_detalle.AttachAsModified<liquidacion_detalle>(existente);
                        }
                    }

                    // A year of 1 or less means the date was never set (DateTime default). An
                    // existing record keeps its stored date, read without tracking so the attached
                    // entity is not affected. A new record gets today's date.
                    if (liqui.fecha.Year <= 1)
                        if (liqui.id > 0)
                            liqui.fecha = contexto.liquidacion.AsNoTracking().FirstOrDefault(l => l.id == liqui.id).fecha;
                        else
                            liqui.fecha = DateTime.Today;

                    contexto.SaveChanges();

                    return liqui.id;
                }
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Periods are "yyyy-MM" strings. Stored periods get an ID of "count*period", where count
        /// is the number of liquidations of that relation in the period. Months added below use the
        /// bare period as ID. The result is ordered newest first.
        /// </summary>
        public IList<ModeloDatos.Tipos.ComboItemStr> ObtenerPeriodosLiquidacionDeRelacion(string schema, int idRelacion)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var periodos = (from liq in contexto.liquidacion
                                where liq.id_relacion == idRelacion
                                select liq.periodo).ToList().Distinct().
                                Select(p => new ModeloDatos.Tipos.ComboItemStr()
                                {
                                    // Runs one count query per distinct period, after the Distinct
                                    // has been done in memory.
                                    ID = string.Format("{0}*{1}", contexto.liquidacion.Count(c => c.periodo == p && c.id_relacion == idRelacion), p),
                                    Nombre = p,
                                }).ToList();

                if (periodos == null) periodos = new List<ModeloDatos.Tipos.ComboItemStr>();

                // With no stored periods, offers the previous, current and next month relative to
                // today.
                if (periodos.Count == 0)
                {
                    DateTime value = DateTime.Today;
                    value = value.AddMonths(-1);
                    periodos.Add(new ModeloDatos.Tipos.ComboItemStr() { ID = String.Format("{0}-{1}", value.Year, value.Month.ToString("00")), Nombre = String.Format("{0}-{1}", value.Year, value.Month.ToString("00")) });
                    value = value.AddMonths(1);
                    periodos.Add(new ModeloDatos.Tipos.ComboItemStr() { ID = String.Format("{0}-{1}", value.Year, value.Month.ToString("00")), Nombre = String.Format("{0}-{1}", value.Year, value.Month.ToString("00")) });
                    value = value.AddMonths(1);
                    periodos.Add(new ModeloDatos.Tipos.ComboItemStr() { ID = String.Format("{0}-{1}", value.Year, value.Month.ToString("00")), Nombre = String.Format("{0}-{1}", value.Year, value.Month.ToString("00")) });
                }
                else
                {
                    // A string maximum picks the latest month because the month is zero-padded, so
                    // "yyyy-MM" sorts chronologically.
                    string ultimoperi = periodos.Max(p => p.Nombre);

                    int anio = Convert.ToInt32(ultimoperi.Split('-')[0]);
                    int mes = Convert.ToInt32(ultimoperi.Split('-')[1]);

                    // The month after the latest stored period is added first, rolling December
                    // over to January of the next year.
                    mes += 1;
                    if (mes > 12)
                    {
                        mes = 1;
                        anio += 1;
                    }

                    periodos.Add(new ModeloDatos.Tipos.ComboItemStr() { ID = String.Format("{0}-{1}", anio, mes.ToString("00")), Nombre = String.Format("{0}-{1}", anio, mes.ToString("00")) });

                    // meses counts the months from that added month to today's month. The loop
                    // then runs meses + 1 times, so the list reaches one month past today. For
                    // example, latest stored month 10 of year Y with today in month 12 of Y: month
                    // 11 is added, meses is 1, and the loop adds month 12 and month 1 of Y+1. If
                    // the added month is already past today, meses is negative and the loop adds
                    // nothing.
                    int meses = DateTime.Today.Month - mes;
                    int anios = (DateTime.Today.Year - anio);
                    if (anios != 0)
                    {
                        meses += anios * 12;
                    }

                    for (; meses >= 0; meses--)
                    {
                        mes += 1;
                        if (mes > 12)
                        {
                            mes = 1;
                            anio += 1;
                        }

                        periodos.Add(new ModeloDatos.Tipos.ComboItemStr() { ID = String.Format("{0}-{1}", anio, mes.ToString("00")), Nombre = String.Format("{0}-{1}", anio, mes.ToString("00")) });
                    }
                }
                //orden creciente        
                var aux = new List<ModeloDatos.Tipos.ComboItemStr>();
                foreach (var item in periodos.OrderBy(d => d.Nombre))
                {
                    aux.Add(item);
                }
                // The ascending pass through aux is reversed here, so only the descending order
                // reaches the caller.
                return aux.OrderByDescending(o => o.Nombre).ToList();
            }
        }

        #endregion
    }
}
