/*
 * Loads supplier voucher detail lines for the given ids from the schema's context and turns each
 * into a TCbtesProveedorParaConsulta, filling names and dates through correlated lookups in the
 * same query. Once the rows are materialized, a second pass sets each row's billing period,
 * sending one query per row. The schema context is disposed in the finally block.
 */
using ModeloDatos;
using ModeloDatos.Tipos;
using NLog;
using Npgsql;
using ServicioDatos;
using ServicioDatos.Azure.Code;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
namespace ServicioDatos.Azure;

public partial class Service : IService {

    public IList<TCbtesProveedorParaConsulta> ObtenerComprobantesPorId(string schema, IList<int> idsComprobantes) {

        ModeloDatosContext contexto = Modelo.ObtenerContexto(schema);
        try {
            using (ModeloDatosContext contextoSist = Modelo.ObtenerContexto("adminglobal")) {
                // An empty id list matches no rows, so an empty list is returned.
                var q = contexto.proveed_cbtes_detalle.Where(pcd => idsComprobantes.Contains(pcd.ID_CBTE));
                // DT_EMISION is the earliest issue date among vouchers with the same id, and null
                // amounts become 0. Names are joined with hyphens: consortium 12 named Torre gives
                // "12-Torre", and unit 5 on floor "3" with no letter and name Perez gives "5-3
                // Perez", with a double space.
                var res = q.Select(pcd => new TCbtesProveedorParaConsulta {

                    CD_CONSORCIO = pcd.CD_CONSORCIO,
                    CD_LIQUIDA_SUBRUBRO = pcd.CD_LIQUIDA_SUBRUBRO,
                    CD_PROVEEDOR = pcd.CD_PROVEED_DETALLE,
                    DS_CBTE_DETALLE = pcd.DS_CBTE_DETALLE,
                    DS_PERIODO = pcd.DS_PERIODO,
                    DT_EMISION = contexto.proveed_cbtes.Where(pc => pc.ID_CBTE == pcd.ID_CBTE).OrderBy(pc => pc.DT_EMISION).Select(pc => pc.DT_EMISION).FirstOrDefault(),
                    ID_CBTE = pcd.ID_CBTE,
                    ID_UNIDAD = pcd.ID_UNIDAD,
                    NO_CBTE_DETALLE = pcd.NO_CBTE_DETALLE,
                    NO_LINEA = pcd.NO_LINEA,
                    VL_IMPORTE = pcd.VL_IMPORTE ?? 0,
                    VL_SALDO = pcd.VL_SALDO ?? 0,
                    anulado = pcd.anulado,
                    emision = pcd.emision,
                    vencimiento = pcd.vencimiento,
                    nombreProveedor = contexto.proveed.Where(pv => pv.CD_PROVEEDOR == pcd.CD_PROVEED_DETALLE).Select(pv => pv.DS_PROVEED_NOMBRE).FirstOrDefault(),
                    nombreConsorcio = pcd.CD_CONSORCIO + "-" + contexto.consorcios.Where(con => con.CD_CONSORCIO == pcd.CD_CONSORCIO).Select(con => con.DS_CONSORCIO_NOMBRE).FirstOrDefault(),
                    nombreUnidad = contexto.unidades.Where(un => un.ID_UNIDAD == pcd.ID_UNIDAD).Select(un => un.NO_UNIDAD + "-" + (un.DS_PISO ?? "") + " " + (un.DS_LETRA ?? "") + " " + (un.DS_LIQUIDACION_NOMBRE ?? "")).FirstOrDefault() ?? "",
                    nombreSubrubro = contexto.cuentas.Where(cu => cu.CD_LIQUIDA_SUBRUBRO == pcd.CD_LIQUIDA_SUBRUBRO).Select(cu => cu.DS_LIQUIDA_SUBRUBRO).FirstOrDefault(),
                    nombreUsuario = contexto.proveed_cbtes.Where(pc => pc.ID_CBTE == pcd.ID_CBTE).Select(pc => pc.ID_USUARIO_ALTA).FirstOrDefault().ToString(),

                    tipo = 1,
                    periodo = "",

                }).ToList();


                foreach (TCbtesProveedorParaConsulta _cbte in res) {
                    // Takes the highest period of the row's consortium that opened before the
                    // issue date. This runs per row because it needs DT_EMISION from the first
                    // query.
                    _cbte.periodo = contexto.periodos.Where(p => p.idConsorcio == _cbte.CD_CONSORCIO && p.apertura < _cbte.DT_EMISION).OrderByDescending(p => p.periodo).Select(p => p.periodo).FirstOrDefault();
                    if (_cbte.periodo == null) {
                        // Fallback takes the year and month of the issue date.
                        _cbte.periodo = _cbte.DT_EMISION?.ToString("yyyy-MM");
                    }
                }

                return res.ToList();


            }
        } finally {
            // contexto is created outside the try, so it is disposed here after both success and
            // exception.
            if (contexto != null)
                contexto.Dispose();
        }

    }
}
