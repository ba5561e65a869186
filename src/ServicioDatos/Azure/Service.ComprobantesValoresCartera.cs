/*
 * Reads cheques in portfolio and supplier vouchers, creates supplier vouchers from payroll
 * settlements, and voids voucher lines for one tenant schema. Each method opens its own context
 * through Modelo.ObtenerContexto(schema) and disposes it before returning, so no state is kept
 * between calls. Queries run either as LINQ over the entity sets or through stored procedures and
 * functions called via Modelo helpers. GuardarComprobantesLiquidacion writes through SaveChanges,
 * and AnularComprobante hands voiding to a database function. Unit "00-000" is used as the "no
 * unit" value when vouchers are written and when they are queried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Transactions;
using System.Xml.Serialization;
using TipoDatos = System.Data.Entity;
using System.Data;
using System.Web;
using System.Threading.Tasks;
using ModeloDatos;
using Newtonsoft.Json;
using ModeloDatos.Tipos;
using System.Runtime.Serialization.Json;
using Microsoft.Data.Extensions;
using System.Web.Script.Serialization;
using System.Data.Common;
using System.Data.Entity;
using ServicioDatos.Azure.Code;
using System.Data.Entity.Core.Objects;
using Npgsql;
using Microsoft;
using NLog;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        /// <summary>
        /// Only rows whose CD_VALOR_ESTADO is "P" or "R" are returned. A null VL_IMPORTE becomes 0,
        /// and the bank name is looked up for each row in bancos by CD_BANCO.
        /// </summary>
        public IList<TValorEnCartera> ObtenerValoresEnCartera(string schema)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                IQueryable<TValorEnCartera> consulta = from val in contexto.caja_valores
                                                      where val.CD_VALOR_ESTADO == "P" || val.CD_VALOR_ESTADO == "R"
                                                      select new TValorEnCartera
                                                      {
                                                          ID_VALOR = val.ID_VALOR,
                                                          DT_EMISION = val.DT_EMISION,
                                                          ID_CAJA = val.ID_CAJA,
                                                          DT_VENCE = val.DT_VENCE.Value,
                                                          CD_VALOR = val.CD_VALOR,
                                                          CD_BANCO = val.CD_BANCO,
                                                          NO_VALOR = val.NO_VALOR,
                                                          DS_TITULAR = val.DS_TITULAR,
                                                          VL_IMPORTE = val.VL_IMPORTE ?? 0,
                                                          CD_VALOR_ORIGEN = val.CD_VALOR_ORIGEN,
                                                          CD_VALOR_ESTADO = val.CD_VALOR_ESTADO,
                                                          DT_ALTA = val.DT_ALTA,
                                                          CD_USUARIO_ALTA = val.CD_USUARIO_ALTA,
                                                          NombreBanco = contexto.bancos.FirstOrDefault(b => (b.CD_BANCO == val.CD_BANCO)).DS_BANCO_NOMBRE,
                                                          IdCheque = val.id
                                                      };

                // ToList runs the query while the context is still open. An IQueryable returned as
                // is would be enumerated only after the using block has disposed the context.
                return consulta.ToList();
            }
        }
        /// <summary>
        /// Filters by both supplier and user. The (int?) cast makes Max yield null on an empty set
        /// instead of throwing, and ?? then turns that null into 0.
        /// </summary>
        public int ObtenerIdMovimientoUltimoPagoProveedor(string schema, int idProveedor, int idUsuario)
        {
            using (var contexto = Modelo.ObtenerContexto (schema)) {
                // With no payments, 0 is returned.
                return (from o in contexto.proveed_opago
                        where o.idProveedor == idProveedor
                        && o.idUsuario == idUsuario
                        select (int?)o.idMovimiento).Max () ?? 0;
            }
        }
        /// <summary>
        /// Return codes are 1 on success, -1 if any settlement already has vouchers, -2 if its
        /// supplier has no positive CD_SERVICIO, and -3 on any exception. SaveChanges runs once
        /// after the loop, so an early return discards every settlement processed so far. For
        /// example, ids [5, 7] with 7 already generated return -1 and nothing for 5 is stored.
        /// </summary>
        public int GuardarComprobantesLiquidacion (string schema, int idUsuario, int[] idLiquidaciones)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                int ret = 0;
                try
                {
                    foreach (int idLiquidacion in idLiquidaciones)
                    {
                        // An id with no settlement yields null here, and the property access below
                        // then throws, which the catch turns into -3.
                        var liq = (from l in contexto.liquidacion
                                  where l.id==idLiquidacion
                                  select l).FirstOrDefault ();
                        if (liq.comprobantes_generados)
                        {
                            return -1;
                        }
                        var proveedor = (from pr in contexto.proveed
                                 where pr.CD_PROVEEDOR == liq.id_proveedor
                                 select pr).FirstOrDefault ();
                        // GetValueOrDefault turns a null CD_SERVICIO into 0, so a null, zero or
                        // negative service all return -2.
                        if(!(proveedor.CD_SERVICIO.GetValueOrDefault () > 0)){
                            return -2;
                        }
                        var detalles = (from d in contexto.liquidacion_detalle
                                        where d.id_liquidacion == idLiquidacion
                                        select d).ToList ();
                        // The settlement's detail lines are collected into a new list, and the two
                        // sums below run in memory over that list.
                        liq.liquidacion_detalle = new List<liquidacion_detalle> (); 
                        foreach (var d in detalles) {
                            liq.liquidacion_detalle.Add (d);
                        }
                        // The balance is the net sum minus the discount sum. Lines with net 1000
                        // and 500 and discounts 100 and 0 give 1400. Settlement 42 gets number
                        // "CS-42", and the voucher falls due one month after now.
                        proveed_cbtes cbte = new proveed_cbtes () {
                            ID_CBTE = -1,
                            CD_CBTE = "FC",
                            CD_CBTE_CONCEPTO = "CS",
                            CD_CONDICION_PAGO = "CT",
                            CD_PROVEEDOR = liq.id_proveedor,
                            DT_ALTA = DateTime.Now,
                            DT_EMISION = DateTime.Now,
                            DT_VENCE = DateTime.Now.AddMonths (1),
                            ID_USUARIO_ALTA = idUsuario,
                            LG_ANULADO = false,
                            NO_CBTE = "CS-" + liq.id.ToString (),
                            VL_SALDO = (liq.liquidacion_detalle.Sum (d => d.monto_neto) -  liq.liquidacion_detalle.Sum (d => d.total_descuento))
                        };
                        // The total is set from the computed balance, so both start equal.
                        cbte.VL_TOTAL = cbte.VL_SALDO;
                        contexto.proveed_cbtes.Add (cbte);
                        // The line is booked to unit "00-000", which the query methods below treat
                        // as "no unit". Adding it through cbte.proveed_cbtes_detalle links it to the
                        // new voucher when both are saved.
                        proveed_cbtes_detalle det = new proveed_cbtes_detalle () {
                            anulado = false,
                            CD_CONSORCIO = liq.id_consorcio,
                            ID_UNIDAD = "00-000",
                            CD_LIQUIDA_SUBRUBRO = proveedor.CD_SERVICIO,
                            CD_PROVEED_DETALLE = liq.id_proveedor,
                            DS_CBTE_DETALLE = "Sueldo neto - " + liq.nombre,
                            ID_CBTE = cbte.ID_CBTE,
                            NO_LINEA = 0,
                            VL_IMPORTE = cbte.VL_SALDO.GetValueOrDefault (),
                            VL_SALDO = cbte.VL_SALDO.GetValueOrDefault (),
                            emision = DateTime.Today,
                            vencimiento = DateTime.Today.AddMonths(1)
                        };
                        cbte.proveed_cbtes_detalle.Add (det);

                        // Setting this flag is what makes a later call with the same settlement
                        // return -1.
                        liq.comprobantes_generados = true;
                    }
                    // A single SaveChanges stores the vouchers, the detail lines and the updated
                    // flags of all settlements together.
                    contexto.SaveChanges ();
                    ret = 1;
                }
                catch
                {
                    // Every exception, including database and validation errors, is reduced to -3,
                    // and its details are not kept.
                    ret = -3;
                }
                return ret;
            }
        }
        /// <summary>
        /// Returns the three newest detail lines for a supplier, ordered by the header's DT_ALTA.
        /// An idConsorcio or idSubrubro of -1 turns that filter off. An idUnidad of "", "00-000" or
        /// "-1" matches any unit.
        /// </summary>
        public IList<LineaComprobante> ObtenerComprobantesAnteriores (string schema, int idProveedor, int idConsorcio, string idUnidad, int idSubrubro)
        {
            using (var contexto = Modelo.ObtenerContexto (schema)) {
                var consulta = from cbte in contexto.proveed_cbtes_detalle
                                 where   cbte.proveed_cbtes.CD_PROVEEDOR == idProveedor
                                 &&      (idConsorcio != -1 ? cbte.CD_CONSORCIO == idConsorcio:true)
                                 &&      (idUnidad != "" && idUnidad != "00-000" && idUnidad != "-1" ? cbte.ID_UNIDAD == idUnidad : true)
                                 &&      (idSubrubro != -1 ? cbte.CD_LIQUIDA_SUBRUBRO == idSubrubro : true)
                                 orderby cbte.proveed_cbtes.DT_ALTA descending
                                 select cbte;

                List<LineaComprobante> ret = new List<LineaComprobante> ();
                // Take(3) is applied in the query, so at most three lines are loaded.
                var anteriores = consulta.Take (3).ToList ();
                foreach (var cbte in anteriores) {
                    // Every line runs two more lookups, one for the consortium name and one for
                    // the account name. CD_CONSORCIO and CD_LIQUIDA_SUBRUBRO are read with .Value,
                    // so both must be set on the line.
                    ret.Add (new LineaComprobante (
                        cbte.NO_CBTE_DETALLE,
                        cbte.CD_CONSORCIO.Value,
                        contexto.consorcios.FirstOrDefault (c => c.CD_CONSORCIO == cbte.CD_CONSORCIO).DS_CONSORCIO_NOMBRE,
                        cbte.ID_UNIDAD, "",
                        cbte.CD_LIQUIDA_SUBRUBRO.Value,
                        contexto.cuentas.FirstOrDefault (c => c.CD_LIQUIDA_SUBRUBRO == cbte.CD_LIQUIDA_SUBRUBRO).DS_LIQUIDA_SUBRUBRO,
                        cbte.DS_CBTE_DETALLE,
                        cbte.DS_PERIODO,
                        cbte.VL_IMPORTE.GetValueOrDefault ()));
                }
                return ret;
            }
        }
        /// <summary>
        /// Without a unit ("" or "00-000") and with idConsorcio of 0 or more, a stored procedure
        /// fills units, accounts and previous vouchers from up to three result sets. Every other
        /// call falls through to the function at the end and fills only Anteriores.
        /// </summary>
        public async Task<TUnidadesCuentasCbtes> CargarUnidadesCuentas (string schema, int idConsorcio, int idProveedor, string idUnidad, int idCuenta)
        {
            TUnidadesCuentasCbtes ret = new TUnidadesCuentasCbtes ();
            using (var contexto = Modelo.ObtenerContexto (schema)) {
                if (string.IsNullOrEmpty (idUnidad) || idUnidad == "00-000") {
                    if (idConsorcio > -1) {
                        // The procedure receives the consortium, the supplier and a
                        // comma-separated list of account types as one string parameter.
                        var command = Modelo.CreateStoreCommand (contexto, "select_unidades_cuentas_cbtesanteriores", CommandType.StoredProcedure);
                        var param = command.CreateParameter ();
                        param.DbType = DbType.Int32;
                        param.ParameterName = "id_consorcio";
                        param.Value = idConsorcio;
                        command.Parameters.Add (param);
                        param = command.CreateParameter ();
                        param.DbType = DbType.Int32;
                        param.ParameterName = "id_proveedor";
                        param.Value = idProveedor;
                        command.Parameters.Add (param);
                        param = command.CreateParameter ();
                        param.DbType = DbType.String;
                        param.ParameterName = "tipo_cuenta";
                        param.Value = "4,1";
                        command.Parameters.Add (param);
                        // The connection is opened by hand, so the finally block below closes it
                        // whatever happens inside the try.
                        command.Connection.Open ();
                        try {
                            // The transaction is used only for reading, with ReadUncommitted
                            // isolation, and it is committed once the reader is done.
                            using (var transaccion = command.Connection.BeginTransaction (System.Data.IsolationLevel.ReadUncommitted)) {

                                using (var reader = await Modelo.EjecutarReader (command, command.Connection, transaccion))
                                {
                                    ret.Unidades = reader.Materialize<ComboItemStr>().ToList();

                                // NextResult moves to the following result set. If the procedure
                                // returns fewer sets, the matching properties stay unset.
                                if (reader.NextResult())
                                {
                                    ret.Cuentas = reader.Materialize<ComboItem>().ToList();
                                }

                                if (reader.NextResult())
                                {
                                    ret.Anteriores = reader.Materialize<LineaComprobante>().ToList();
                                    }
                                }
                                transaccion.Commit ();
                                // When an account is given (0 or more), the previous vouchers from
                                // the procedure are replaced with the function's result, which is
                                // filtered by that account.
                                if (idCuenta >= 0) {
                                    ret.Anteriores = Modelo.EjecutarFuncion<LineaComprobante> (contexto, "select_cbtesanteriores",
                                        new Dictionary<string, object> () {
                                            { "id_proveedor", idProveedor },
                                            { "id_consorcio", idConsorcio },
                                            { "id_unidad", idUnidad != "00-000" ? idUnidad : "" },
                                            { "id_cuenta", idCuenta } }).ToList ();
                                }
                                // Returning here runs the finally block, so the connection is
                                // closed before the caller gets the result.
                                return ret;
                            }
                        }
                        finally {
                            if (command.Connection.State == ConnectionState.Open) {
                                command.Connection.Close ();
                            }
                        }
                    }
                }
                // Reached when a unit is given or idConsorcio is below 0. On this path Unidades
                // and Cuentas are never assigned.
                ret.Anteriores = Modelo.EjecutarFuncion<LineaComprobante> (contexto, "select_cbtesanteriores",
                    new Dictionary<string, object> () {
                        { "id_proveedor", idProveedor },
                        { "id_consorcio", idConsorcio },
                        { "id_unidad", idUnidad != "00-000" ? idUnidad : "" },
                        { "id_cuenta", idCuenta } }).ToList ();
            }
            return ret;
        }        
        /// <summary>
        /// Voiding one voucher line is left entirely to the database function
        /// anular_cbte_proveedor, and its nullable bool result is returned unchanged.
        /// </summary>
        public bool? AnularComprobante (string schema, int idCbte, int nroLinea, int idUsuario)
        {
            using (var contexto = Modelo.ObtenerContexto (schema)) {
                return Modelo.EjecutarFuncionEscalar<bool?> (contexto, "anular_cbte_proveedor", new Dictionary<string, object> () { { "id_comprobante", idCbte },
                                                                                                   { "nro_linea", nroLinea },
                                                                                                   { "id_usuario", idUsuario } });
            }
        }
        /// <summary>
        /// Reuses the document combo loader with "Recs" and false, which returns JSON text. That
        /// text is deserialized into a dictionary whose values are lists of row dictionaries.
        /// </summary>
        public async Task<IDictionary<string, IList<IDictionary<string, object>>>> CargarCombosConsultaComprobantes (string schema)
        {
            var combosBase = await this.CombosCargarEnDocumento (schema, "Recs", false);
            return JsonConvert.DeserializeObject<Dictionary<string, IList<IDictionary<string, object>>>> (combosBase);
        }
    }
}
