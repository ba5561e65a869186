/*
 * Builds a collection report for one consortium from the data of the given schema. It loads the
 * movement detail rows that pass the filters and groups them in memory by movement, consortium,
 * unit and receipt. Each group is then joined with its unit description and receipt date to form
 * one report row, with Importe as the group's sum and the other fields taken from the group's
 * first row. Finally it appends a placeholder row for every unit of the consortium that got no
 * row, so the result covers all of its units.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ServiceModel;
using ServicioDatos.Azure.Code;
using Tipos;
using ModeloDatos;
using System.ServiceModel.Activation;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        public List<TReporteCobranza> ReporteCobranzaNuevo(string schema, int idConsorcio, string periodo, int usuario, int especial, string unidad, DateTime desde, DateTime hasta)
        {
            // Every query below runs on this one context, which is disposed when the method
            // returns; each result is materialized with ToList before that happens.
            using (ModeloDatos.ModeloDatosContext dbContext = Modelo.ObtenerContexto(schema))
            {
                var consorcio = dbContext.consorcios
                    .SingleOrDefault(c => c.CD_CONSORCIO == idConsorcio);
                // A null period is turned into an empty string, which makes the filter below use
                // the desde/hasta date range instead of a period match.
                periodo = periodo ?? "";

                // Filter rules: a negative usuario means any user; especial -1 keeps only rows
                // that are not annulled, especial 2 keeps only annulled rows, and any other value
                // keeps both; unidad "00-000" means every unit; only tipoDoc 0 passes. ToList runs
                // the query before GroupBy, so grouping happens in memory. For example, two detail
                // rows of one movement, unit and receipt with importe 100 and 50 become one group,
                // and later one row with Importe 150.
                var movimientos = dbContext.movimientos_detalle.Where(det => 
                    det.idConsorcio == idConsorcio &&
                    (periodo != "" ? det.idPeriodo == periodo : true) &&
                    (periodo == "" ? (det.movimientos.fecha >= desde.Date && det.movimientos.fecha <= hasta.Date) : true) &&
                    (usuario >= 0 ? det.movimientos.idUsuario == usuario : true) &&
                    det.movimientos.tipoDoc == 0 &&
                    (especial == -1 ? det.anulado == false : true) &&
                    (especial == 2 ? det.anulado == true : true) &&
                    (unidad != "00-000" ? det.idUnidad == unidad : true)
                ).Select(det => new
                {
                    det.idMovimiento,
                    det.idRecibo,
                    det.idConsorcio,
                    det.idUnidad,
                    det.idPeriodo,
                    det.importe,
                    det.anulado,
                    det.movimientos.tipo,
                    det.movimientos.fecha,
                    det.movimientos.descripcion,
                    det.movimientos.fechaAlta,
                    det.movimientos.idCaja,
                    det.movimientos.idUsuario,
                    det.movimientos.tipoDoc,
                    det.movimientos.idDoc
                }           
                ).ToList().GroupBy(det => new { det.idMovimiento, det.idConsorcio, det.idUnidad, det.idRecibo }
                ).ToList();

                //Obtener unidades del query
                var unidadesIds = movimientos.Select(g => g.Key.idUnidad).Distinct().ToList();
                // Loads only the units that appear in the groups. The inner join that follows
                // drops any group whose unit is not found here.
                var unidadesInfo = dbContext.unidades.Where(u => unidadesIds.Contains(u.ID_UNIDAD)).Select(u => new
                {
                    u.ID_UNIDAD,
                    u.NO_UNIDAD,
                    u.DS_PISO,
                    u.DS_LETRA,
                    u.DS_LIQUIDACION_NOMBRE
                }).ToList();

                //Obtener la fecha de recibos
                var idsRecibos = movimientos.Select(g => g.Key.idRecibo).Distinct().ToList();
                // Receipt dates are fetched the same way, and the second inner join drops any
                // group whose receipt is missing from this list.
                var recibosInfo = dbContext.unidades_recibo.Where(r => idsRecibos.Contains(r.idRecibo)).Select(r => new
                {
                    r.idRecibo,
                    r.fecha
                }).ToList();

                //Unificar las consultas anteriores
                var data = movimientos.Join(unidadesInfo, grupo => grupo.Key.idUnidad, unidadInfo => unidadInfo.ID_UNIDAD, (grupo, unidadInfo) => new { grupo, unidadInfo }
                ).Join(recibosInfo, movimientoUnidad => movimientoUnidad.grupo.Key.idRecibo, recibo => recibo.idRecibo, (movimientoUnidad, recibo) => new { movimientoUnidad, recibo }
                ).Select(a => new TReporteCobranza()
                {
                    IdMovimiento = a.movimientoUnidad.grupo.Key.idMovimiento,
                    IdRecibo = a.movimientoUnidad.grupo.Key.idRecibo,
                    IdConsorcio = idConsorcio,
                    IdUnidad = a.movimientoUnidad.grupo.Key.idUnidad,
                    Importe = a.movimientoUnidad.grupo.Sum(d => d.importe),
                    Anulado = a.movimientoUnidad.grupo.First().anulado ?? false,
                    Tipo = a.movimientoUnidad.grupo.First().tipo,
                    FechaRecibo = a.recibo.fecha,
                    FechaMovimiento = a.movimientoUnidad.grupo.First().fecha,
                    Descripcion = a.movimientoUnidad.grupo.First().descripcion,
                    FechaAlta = a.movimientoUnidad.grupo.First().fechaAlta,
                    IdCaja = a.movimientoUnidad.grupo.First().idCaja,
                    IdUsuario = a.movimientoUnidad.grupo.First().idUsuario,
                    TipoDoc = a.movimientoUnidad.grupo.First().tipoDoc,
                    IdDoc = a.movimientoUnidad.grupo.First().idDoc,
                    NombreUnidad = a.movimientoUnidad.unidadInfo.NO_UNIDAD + "-" + (a.movimientoUnidad.unidadInfo.DS_PISO ?? "") + " " + (a.movimientoUnidad.unidadInfo.DS_LETRA ?? "") + " " + (a.movimientoUnidad.unidadInfo.DS_LIQUIDACION_NOMBRE ?? "")
                }
                ).ToList();

                //Ubicar aquellas unidades que están en el consorcio y no fueron recuperadas con el query, son unidades que no se usan
                //en los movimientos y por ende no tienen datos son el query
                List<string> unidadesEnQuery = data.Select(r => r.IdUnidad).ToList();
                // The units of the consortium whose id is absent from data become rows with -1
                // ids, a zero Total, empty texts and the current time as their dates. NombreUnidad
                // uses the same format as above, so a null piso, letra or nombre leaves an empty
                // slot between the separators.
                var unidadesSinMovimientos = dbContext.unidades.Where(u => u.CD_CONSORCIO == idConsorcio && !unidadesEnQuery.Contains(u.ID_UNIDAD)).Select(u => new TReporteCobranza()
                {
                    Id = -1,
                    IdRecibo = -1,
                    Tipo = -1,
                    Fecha = DateTime.Now,
                    Descripcion = "",
                    PeriodoCaja = "",
                    Total = 0,
                    FechaAlta = DateTime.Now,
                    Anulado = false,
                    IdCaja = -1,
                    IdUsuario = -1,
                    TipoDoc = -1,
                    IdDoc = -1,
                    NombreConsorcio = "",
                    IdConsorcio = idConsorcio,
                    NombreUsuario = "",
                    NombreUnidad = u.NO_UNIDAD + "-" + (u.DS_PISO ?? "") + " " + (u.DS_LETRA ?? "") + " " + (u.DS_LIQUIDACION_NOMBRE ?? ""),
                    IdUnidad = u.ID_UNIDAD
                }).ToList();
                // The placeholder rows are added after all movement rows, so they always come at
                // the end of the list.
                data.AddRange(unidadesSinMovimientos);

                // The list is fully built in memory, so it is still usable after the context is
                // disposed.
                return data;
            }
        }
    }
}
