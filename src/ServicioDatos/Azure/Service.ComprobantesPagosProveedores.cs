/*
 * Lists, edits and voids supplier vouchers (proveed_cbtes with their proveed_cbtes_detalle lines),
 * and lists supplier payments. The two listing methods build raw SQL text through
 * QueryBuilderListados and run it with ComprobanteDao. They then drop rows whose CD_CONSORCIO is
 * not among the caller's "consorcios" claims from ObtenerTransaccion. The write methods open a
 * context per schema with Modelo.ObtenerContexto and work inside a database transaction that is
 * committed only after SaveChanges. Editing and voiding load periods through CargarPeriodos and
 * compare a voucher's DT_ALTA with its consortium's apertura to decide whether amounts and group
 * imputations (movimientos_por_grupo, also read by ObtenerGruposComprobante) may change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using System.ServiceModel.Activation;
using System.Threading.Tasks;
using AdministracionGlobal;
using AdministracionGlobal.Ayudantes;
using AdministracionGlobalAccesoADatos.Dao.Impl;
using AdministracionGlobalAccesoADatos.QueryBuilders;
using AdministracionGlobalEntidades;
using ModeloDatos;
using ModeloDatos.Tipos;
using ServicioDatos.Azure.Code;
using System.Dynamic;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        #region Comprobantes proveedores
        /// <summary>
        /// Builds one WHERE string and one extra-join string from the filters, adds the fixed
        /// columns, orders newest first, runs the query and returns the rows that pass the
        /// consortium-claim filter, with claseInmueble folded into grupo.
        /// </summary>
        public async Task<IList<IDictionary<string, object>>> CargarListadoComprobantesConsulta(
                string schema, int proveedor, int consorcio, bool anulados, int cuenta, DateTime? desde, DateTime? hasta,
                bool soloAcuenta, bool soloCbtes, bool saldoCero, string idUnidad
            )
        {

            var qbListado = new QueryBuilderListados("pcbtes");
            
            qbListado.SetSchema(schema);
            // Starts with a space because it is appended directly after the proveedores join text
            // when the query is assembled.
            string joins = " ";
            string condiciones = "";
            // Separator placed before each condition: it stays empty until the first condition is
            // added and is " and " afterwards, so proveedor 5 with no other optional filter starts
            // the clause as " pcbtes.CD_PROVEEDOR = 5" with no leading and.
            string sjoin = "";
            
            if (proveedor > 0)
            {
                condiciones += sjoin + " pcbtes.CD_PROVEEDOR = " + proveedor;
                sjoin = " and ";
            }
            if (consorcio > 0)
            {
                // The IndexOf check means the detail table is joined at most once even when
                // consorcio, idUnidad and cuenta are all given; the join is limited to no_linea =
                // 0, so these three filters only look at the first line of each voucher.
                if (joins.IndexOf("pcbtes_detalle") < 0)
                    joins += " inner join proveed_cbtes_detalle pcbtes_detalle on pcbtes_detalle.ID_CBTE = pcbtes.ID_CBTE and pcbtes_detalle.no_linea = 0";
                condiciones += sjoin + " pcbtes_detalle.CD_CONSORCIO = " + consorcio;
                sjoin = " and ";
            }
            if (idUnidad != null)
            {
                if (joins.IndexOf("pcbtes_detalle") < 0)
                    joins += " inner join proveed_cbtes_detalle pcbtes_detalle on pcbtes_detalle.ID_CBTE = pcbtes.ID_CBTE and pcbtes_detalle.no_linea = 0";
                // Backslashes are doubled and single quotes doubled so the unit text stays inside
                // the SQL string literal of the REGEXP.
                string idUnidadEscapado = idUnidad.Replace("\\", "\\\\").Replace("'", "''");
                // The pattern allows any number of leading zeros before the unit, so idUnidad "12"
                // matches stored values "12", "012" and "0012", but not "120".
                condiciones += sjoin + " pcbtes_detalle.id_unidad REGEXP '^[0]*" + idUnidadEscapado + "$'";
                sjoin = " and ";
            }
            // Hiding voided vouchers needs both checks: the LG_ANULADO flag, and no anulaciones
            // row with tipo 3 for the voucher; the derived table groups by idAnulado so the left
            // join adds at most one row per voucher.
            if (!anulados)
            {
                if (joins.IndexOf("movimientos_anulados") < 0)
                    joins += " left join (SELECT an.idAnulado FROM anulaciones an where an.tipo=3 group by idAnulado) movimientos_anulados on movimientos_anulados.Idanulado = pcbtes.ID_CBTE";
                condiciones += sjoin + " (pcbtes.LG_ANULADO = 0 or pcbtes.LG_ANULADO is null) and movimientos_anulados.Idanulado is null";
                sjoin = " and ";
            }
            else
            {
                joins += " left join anulaciones anul on anul.tipo = 3 and anul.idAnulado = pcbtes.ID_CBTE";
            }
            
            if (cuenta > 0)
            {
                if (joins.IndexOf("pcbtes_detalle") < 0)
                    joins += " inner join proveed_cbtes_detalle pcbtes_detalle on pcbtes_detalle.ID_CBTE = pcbtes.ID_CBTE and pcbtes_detalle.no_linea = 0";
                condiciones += sjoin + " pcbtes_detalle.cd_liquida_subrubro = " + cuenta;
                sjoin = " and ";
            }
            // Exactly one voucher-type condition is always added, and soloAcuenta wins over
            // soloCbtes: soloAcuenta gives CD_CBTE '2' with an untouched balance (saldo equal to
            // total), otherwise soloCbtes false gives only '1' and soloCbtes true gives everything
            // except '2'.
            if (soloAcuenta) 
            {
                condiciones += sjoin + " pcbtes.CD_CBTE = '2' and pcbtes.VL_SALDO = pcbtes.VL_TOTAL";
            }
            else if (!soloCbtes)
            {
                condiciones += sjoin + " pcbtes.CD_CBTE = '1'";
            }
            else
            {
                condiciones += sjoin + " pcbtes.CD_CBTE <> '2'";
            }
            // Set unconditionally because the voucher-type condition above was always appended, so
            // every later condition needs a leading and.
            sjoin = " and ";
            // The balance filter is always applied: either only fully settled vouchers or only
            // those with some balance left, never both at once.
            if (saldoCero)
                condiciones += sjoin + " pcbtes.VL_SALDO = 0";
            else
                condiciones += sjoin + " pcbtes.VL_SALDO <> 0";
            
            sjoin = " and ";
            
            if (desde != null)
            {
                // Both date bounds are exclusive on DT_ALTA, so a voucher created exactly at desde
                // or hasta is left out; the invariant culture keeps the date text in a fixed shape
                // regardless of the server's regional settings.
                condiciones += sjoin + " pcbtes.DT_ALTA > '" + desde.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'";
                sjoin = " and ";
            }
            if (hasta != null)
            {
                condiciones += sjoin + " pcbtes.DT_ALTA < '" + hasta.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'";
                sjoin = " and ";
            }

            // Added without an alias; the loop below appends claseInmueble to this value when the
            // row carries one.
            qbListado.AgregarColumna("grupo");
            // Placeholder column that always returns an empty string, so callers get the key even
            // though no departments are looked up here.
            qbListado.AgregarColumna("'' as departamentos", "departamentos");
            qbListado.AgregarColumna("pcbtes.ID_CBTE", "idCbte");
            qbListado.AgregarColumna("pcbtes.NO_CBTE", "nroCbte");
            qbListado.AgregarColumna("pcbtes.DT_EMISION", "emision");
            qbListado.AgregarColumna("pcbtes.DT_VENCE", "vence");
            qbListado.AgregarColumna("prov.DS_PROVEED", "proveedor");
            qbListado.AgregarColumna("pcbtes.VL_TOTAL", "total");
            qbListado.AgregarColumna("pcbtes.VL_SALDO", "saldo");
            qbListado.AgregarColumna("pcbtes.DT_ALTA", "alta");

            // When voided rows are hidden the movimientos_anulados join exists and can be
            // referenced; otherwise that join is not added, so the text comes from correlated
            // subqueries: a single description when LG_ANULADO is 1, or all descriptions joined
            // with '<br />' otherwise (null when there are none).
            if (!anulados)
                qbListado.AgregarColumna("if(pcbtes.LG_ANULADO = 1 or movimientos_anulados.Idanulado is not null, 'Anulado', '') as anulado");
            else
                qbListado.AgregarColumna("if(pcbtes.LG_ANULADO = 1," + 
                    "(select ans.descripcion from anulaciones ans where ans.idAnulado = pcbtes.ID_CBTE and ans.tipo = 3 group by ans.idAnulado)," +
                    "(select group_concat(ans.descripcion separator '<br />')"+
                    "   from anulaciones ans "+
                    "   where ans.idAnulado = pcbtes.ID_CBTE and ans.tipo = 3 "+
                    "   group by ans.idAnulado) "+
                    ") as anulado");
            
            qbListado.AgregarTabla("proveed_cbtes pcbtes");
            // The proveedores join always comes first and the joins gathered above are appended
            // after it.
            qbListado.AgregarJoin("inner join proveedores prov on prov.CD_PROVEEDOR = pcbtes.CD_PROVEEDOR" + joins);
            qbListado.AgregarCondicion(condiciones);

            qbListado.AgregarOrden("pcbtes.ID_CBTE DESC");
            
            string query = qbListado.ObtenerQuery();
            // Rows come back as dictionaries keyed by column alias; the claim filter is applied in
            // memory, after the query has run.
            List<Dictionary<string, object>> json = await new ComprobanteDao(schema).ObtenerRegistrosJson(query);
            TransaccionDto transaccion = ObtenerTransaccion();
            IList<IDictionary<string, object>> _json = new List<IDictionary<string, object>>();

            foreach (Dictionary<string, object> registro in json)
            {
                // The claim filter only applies when the caller has at least one "consorcios"
                // claim; then a row is kept only if some claim Id equals the row's CD_CONSORCIO,
                // and without such claims every row passes.
                if (transaccion.Claims != null && transaccion.Claims.Exists(p => p.Tipo == "consorcios"))
                {
                    if (!transaccion.Claims.Exists(p => p.Tipo == "consorcios" && p.Id == (int)registro["CD_CONSORCIO"]))
                        continue;
                }
                if (registro.ContainsKey("claseInmueble"))
                {
                    // String concatenation turns a null part into an empty string, so grupo "A"
                    // with claseInmueble "B" becomes "AB", and a null grupo with "B" becomes "B".
                    registro["grupo"] = "" + registro["grupo"] + registro["claseInmueble"];
                    registro.Remove("claseInmueble");
                }

                _json.Add(registro);
            }

            return _json;
        }
        
        /// <summary>
        /// Maps the PuedePagarse check to a numeric code: 1 when the vouchers cannot be paid with
        /// the given payments, 0 otherwise.
        /// </summary>
        public int PuedePagarseConValores(string schema, List<TComprobacionPago> cbtes, List<TComprobacionPago> pagos, List<AdministracionGlobal.Ayudantes.LineaPago> lineasPago)
        {
            if (!PuedePagarse(schema, cbtes, pagos))
                return 1;
            return 0;
        }

        public bool GuardarNotaCreditoProveedor(string schema, int idProveedor, int idConsorcio, int idCuenta, string detalle, decimal importe, int idUsuario)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                try
                {
                    using var transaccion = context.Database.BeginTransaction();
                    proveed_cbtes cbte = new proveed_cbtes();
                    proveed_cbtes_detalle deta = new proveed_cbtes_detalle();
                    cbte.CD_CBTE = AdministracionGlobalUI2.TipoCbteProveedor.nc_prove.ToString();
                    cbte.CD_CBTE_CONCEPTO = AdministracionGlobalUI2.TipoCbteProveedor.nc_prove.ToString();
                    cbte.CD_CONDICION_PAGO = "CT";
                    cbte.CD_PROVEEDOR = idProveedor;
                    cbte.DT_ALTA = DateTime.Now;
                    cbte.DT_EMISION = DateTime.Now;
                    // The due date is one month after the current time; emission and creation both
                    // use the current time.
                    cbte.DT_VENCE = DateTime.Now.AddMonths(1);
                    cbte.ID_USUARIO_ALTA = idUsuario;
                    cbte.LG_ANULADO = false;
                    // The amount is stored negated, so importe 150 gives total and balance -150.
                    cbte.VL_SALDO = -importe;
                    cbte.VL_TOTAL = -importe;

                    context.proveed_cbtes.Add(cbte);
                    // This first save is needed so the database assigns ID_CBTE, which both the
                    // voucher number and the detail line depend on.
                    context.SaveChanges();

                    // The id is padded to 13 digits, so ID_CBTE 42 gives "NC-0000000000042"; the
                    // tracked entity is updated by the second SaveChanges.
                    cbte.NO_CBTE = "NC-" + cbte.ID_CBTE.ToString("0000000000000");

                    deta.anulado = false;
                    deta.CD_CONSORCIO = idConsorcio;
                    deta.CD_LIQUIDA_SUBRUBRO = idCuenta;
                    deta.CD_PROVEED_DETALLE = cbte.CD_PROVEEDOR.Value;
                    deta.DS_CBTE_DETALLE = detalle;
                    // The detail line is filed under the consortium's current period as returned
                    // by ObtenerPeriodoActualConsorcio.
                    deta.DS_PERIODO = ObtenerPeriodoActualConsorcio(schema, idConsorcio).periodo;
                    deta.ID_CBTE = cbte.ID_CBTE;
                    deta.ID_UNIDAD = "00-000";
                    deta.NO_CBTE_DETALLE = cbte.NO_CBTE;
                    deta.NO_LINEA = 0;
                    deta.VL_IMPORTE = -importe;
                    deta.VL_SALDO = -importe;
                    deta.emision = cbte.DT_EMISION ?? DateTime.Now;
                    deta.vencimiento = cbte.DT_VENCE ?? DateTime.Now;

                    context.proveed_cbtes_detalle.Add(deta);
                    context.SaveChanges();
                    transaccion.Commit();

                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the group imputations stored for one voucher line with tipo Comprobantes; ToList
        /// runs the query before the context is disposed.
        /// </summary>
        public IList<movimientos_por_grupo> ObtenerGruposComprobante(string schema, int id, int linea)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                return context.movimientos_por_grupo.Where(m => m.idMovimiento == id && m.nroLinea == linea && m.tipo == (int)TipoImputacion.Comprobantes).ToList();
            }
        }

        /// <summary>
        /// Two passes in one transaction. The first pass updates each received detail line and,
        /// when allowed, its amount, rescaling stored imputations proportionally. The second pass
        /// applies the explicit imputations in grupos. One SaveChanges at the end; any exception
        /// returns false with nothing committed.
        /// </summary>
        public bool GuardarEdicionComprobantesProveedores(string schema, IList<proveed_cbtes_detalle> cbtes, IList<movimientos_por_grupo> grupos)
        {
            try
            {
                using (var context = Modelo.ObtenerContexto(schema))
                {
                    context.Database.Connection.Open();
                    using (var transaction = context.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                    {
                        //obtengo todos los periodos
                        List<periodos> periodos = CargarPeriodos(schema).ToList();

                        var _ids = cbtes.Select(c => c.ID_CBTE).ToList();
                        // Headers are loaded once for all received ids so DT_ALTA can be read in
                        // both passes without a query per line.
                        var _cbtes = context.proveed_cbtes.Where(p => _ids.Contains(p.ID_CBTE)).ToList();

                        //recorro todos los comprobantes recibidos
                        foreach (var cbte in cbtes)
                        {
                            // Received lines without a stored match on ID_CBTE and NO_LINEA are
                            // skipped without any error.
                            var _cbteGuardado = context.proveed_cbtes_detalle.FirstOrDefault(c => c.ID_CBTE == cbte.ID_CBTE && c.NO_LINEA == cbte.NO_LINEA);
                            if (_cbteGuardado != null)
                            {
                                // This comparison must run before the stored fields are
                                // overwritten below. When the account or unit changes, movements
                                // of type compra_remito_mayordisponible still booked to the old
                                // subrubro for this line are moved to the new subrubro and unit.
                                if (_cbteGuardado.CD_LIQUIDA_SUBRUBRO != cbte.CD_LIQUIDA_SUBRUBRO || _cbteGuardado.ID_UNIDAD != cbte.ID_UNIDAD)
                                {
                                    foreach (var _mov in context.movimientos_detalle.Where(d => d.idCbteDetalle == cbte.ID_CBTE
                                                && d.noLineaDetalle == cbte.NO_LINEA
                                                && d.movimientos.tipoDoc == (int)TipoMovimiento.compra_remito_mayordisponible
                                                && d.idSubrubro == _cbteGuardado.CD_LIQUIDA_SUBRUBRO.Value).ToList())
                                    {
                                        _mov.idSubrubro = cbte.CD_LIQUIDA_SUBRUBRO.Value;
                                        _mov.idUnidad = cbte.ID_UNIDAD;
                                    }
                                }

                                _cbteGuardado.CD_LIQUIDA_SUBRUBRO = cbte.CD_LIQUIDA_SUBRUBRO;
                                _cbteGuardado.NO_CBTE_DETALLE = cbte.NO_CBTE_DETALLE;
                                _cbteGuardado.DS_CBTE_DETALLE = cbte.DS_CBTE_DETALLE;
                                _cbteGuardado.DS_PERIODO = cbte.DS_PERIODO;
                                _cbteGuardado.emision = cbte.emision;
                                _cbteGuardado.vencimiento = cbte.vencimiento;
                                _cbteGuardado.ID_UNIDAD = cbte.ID_UNIDAD;

                                // The amount changes only when it really differs and the stored
                                // line has nothing applied to it yet, meaning importe still equals
                                // saldo; the balance is then reset to the new amount.
                                if (_cbteGuardado.VL_IMPORTE != cbte.VL_IMPORTE &&
                                    _cbteGuardado.VL_IMPORTE == _cbteGuardado.VL_SALDO)
                                {
                                    // A consortium id of zero or less skips the period check
                                    // through short-circuit evaluation. Otherwise the voucher must
                                    // have been created after the apertura of the first period
                                    // listed for that consortium.
                                    if (cbte.CD_CONSORCIO <= 0 ||
                                            _cbtes.FirstOrDefault(c => c.ID_CBTE == cbte.ID_CBTE).DT_ALTA > periodos.FirstOrDefault(p => p.idConsorcio == cbte.CD_CONSORCIO).apertura)
                                    {

                                        // The old amount is kept as the base for the proportional
                                        // rescale below; a null becomes zero.
                                        decimal importeAnterior = _cbteGuardado.VL_IMPORTE ?? decimal.Zero;
                                        _cbteGuardado.VL_IMPORTE = cbte.VL_IMPORTE ?? decimal.Zero;
                                        _cbteGuardado.VL_SALDO = (cbte.VL_IMPORTE ?? decimal.Zero);
                                        //reacomodo todas las lineas de la imputaci�n
                                        if (grupos.FirstOrDefault(g => g.idMovimiento == cbte.ID_CBTE && g.nroLinea == cbte.NO_LINEA) == null)
                                        {
                                            // Rescaling only runs when grupos holds no imputation
                                            // for this voucher and line, because those lines get
                                            // explicit amounts in the second pass.
                                            foreach (var mpg in context.movimientos_por_grupo.Where(m => m.idMovimiento == cbte.ID_CBTE && m.nroLinea == cbte.NO_LINEA && m.tipo == (int)TipoImputacion.Comprobantes).ToList())
                                            {
                                                // Each group keeps its share: old 1000 with a group
                                                // of 250 gives 0.25, so a new amount of 1200 sets
                                                // that group to 300. An old amount of zero throws
                                                // DivideByZeroException, which the outer catch turns
                                                // into false.
                                                decimal porcGrupo = mpg.importe / importeAnterior;
                                                mpg.importe = (cbte.VL_IMPORTE ?? decimal.Zero) * porcGrupo;
                                            }
                                        }
                                    }
                                }
                            }
                        }



                        //recoro todas las imputaciones que viene en grupos, pueden no estar en lasBDs de todas las l�neas
                        foreach (var mpg in grupos.GroupBy(g => g.idMovimiento).ToList())
                        {
                            //busco el comprobante en la b
                            var _cbteGuardado = _cbtes.FirstOrDefault(c => c.ID_CBTE == mpg.Key);
                            // A missing DT_ALTA counts as the current time, which treats the
                            // voucher as created after the period opened.
                            DateTime alta = _cbteGuardado.DT_ALTA ?? DateTime.Now;

                            // Received imputations are handled per voucher and then per line
                            // number.
                            foreach (var lineas in mpg.GroupBy(m => m.nroLinea).ToList())
                            {

                                // The consortium of the line's first imputation decides which
                                // period is used for the whole line. Imputations are only touched
                                // when the voucher was created after that period's apertura;
                                // otherwise the line's received groups are ignored.
                                var CD_CONSORCIO = lineas.FirstOrDefault().idConsorcio;
                                var periodo = periodos.FirstOrDefault(p => p.idConsorcio == CD_CONSORCIO);
                                //si el comprobante es nuevo, por ejemplo uno que tenga impositivos, se tiene que crear la imputaci�n
                                if (alta.CompareTo(periodo.apertura) > 0)
                                {
                                    // The principal group is the consortium's first liquida_grupos
                                    // row flagged principal. The line counts as manual unless the
                                    // principal group's received amount equals the sum of all
                                    // received amounts: principal 500 of 500 is not manual,
                                    // principal 300 plus another 200 is. No principal group, or no
                                    // received row for it, also counts as manual.
                                    var principal = context.liquida_grupos.FirstOrDefault(g => g.CD_CONSORCIO == CD_CONSORCIO && (g.principal ?? false));
                                    //si la uncia imputacion (caso manual nuevo) es diferente a si se impute todo, entonces es manual
                                    bool manual = (lineas.FirstOrDefault(l => l.idGrupo == principal?.id)?.importe != lineas.Sum(l => l.importe));

                                    //imputaciones guardadas de la l�nea
                                    var guardadas = context.movimientos_por_grupo.Where(m => m.idMovimiento == mpg.Key && m.nroLinea == lineas.Key && m.tipo == (int)TipoImputacion.Comprobantes).ToList();

                                    //recorro todas las l�neas que recibido
                                    foreach (var linea in lineas)
                                    {
                                        // Stored imputations are matched by group. A match gets
                                        // the received amount; stored groups missing from the
                                        // received set are left unchanged.
                                        var imputacionGuardada = guardadas.FirstOrDefault(m => m.idGrupo == linea.idGrupo);

                                        if ((imputacionGuardada != null))
                                        {
                                            if (imputacionGuardada.importe != linea.importe)
                                            {
                                                imputacionGuardada.importe = linea.importe;
                                            }
                                        }
                                        else if (manual)
                                        {
                                            // Groups not yet stored are inserted only for manual
                                            // lines, filed under the period found above.
                                            linea.idPeriodo = periodo.periodo;
                                            context.movimientos_por_grupo.Add(linea);
                                        }
                                    }
                                }
                            }
                        }
                        // A single save covers both passes, so a failure anywhere leaves the
                        // transaction uncommitted.
                        context.SaveChanges();
                        transaction.Commit();
                        return true;

                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Voids each received line only when its stored amount equals both the received amount and
        /// its own balance, records an anulaciones row for it, and returns one result per received
        /// line saying whether it was voided.
        /// </summary>
        public IList<proveed_cbtes_detalle> AnularComprobantesProveedores(string schema, IList<proveed_cbtes_detalle> cbtes, int idUsuario)
        {
            var aRetornar = new List<proveed_cbtes_detalle>();
            try
            {
                using (var context = Modelo.ObtenerContexto(schema))
                {
                    context.Database.Connection.Open();
                    using (var transaction = context.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                    {
                        var periodos = CargarPeriodos(schema).ToList();

                        var _ids = cbtes.Select(a => a.ID_CBTE).ToList();
                        var _cbtes = context.proveed_cbtes.Where(p => _ids.Contains(p.ID_CBTE)).ToList();

                        foreach (var cbte in cbtes)
                        {
                            var _cbteGuardado = context.proveed_cbtes_detalle.FirstOrDefault(c => c.ID_CBTE == cbte.ID_CBTE);
                            var _lineaGuardada = context.proveed_cbtes_detalle.FirstOrDefault(c => c.ID_CBTE == cbte.ID_CBTE && c.NO_LINEA == cbte.NO_LINEA);
                            if (_lineaGuardada != null)
                            {
                                // Requiring importe equal to saldo means lines with any amount
                                // already applied are never voided here.
                                if (_lineaGuardada.VL_IMPORTE == cbte.VL_IMPORTE && _lineaGuardada.VL_IMPORTE == _lineaGuardada.VL_SALDO)
                                {
                                    _lineaGuardada.anulado = true;
                                    // The input object is marked too, because the result entry
                                    // built below reads its anulado flag.
                                    cbte.anulado = true;
                                    // idAnulado holds the voucher id, not the line number, so
                                    // every line voided from the same voucher adds another row
                                    // with the same idAnulado.
                                    context.anulaciones.Add(new anulaciones { tipo = (int)TipoTransaccionReferencia.T_PROVE_CBTES_DETALLE, descripcion = "Anulaci�n de comprobante de proveedor - " + _lineaGuardada.CD_PROVEED_DETALLE, idUsuario = idUsuario, fecha = DateTime.Now, idAnulado = _lineaGuardada.ID_CBTE });

                                    // For vouchers with concept "CS", the linked liquidacion is
                                    // found through the voucher number and its
                                    // comprobantes_generados flag is cleared.
                                    if (_cbtes.FirstOrDefault(c => c.ID_CBTE == cbte.ID_CBTE).CD_CBTE_CONCEPTO == "CS")
                                    {
                                        // The liquidation id is the second dash-separated part of
                                        // NO_CBTE, so a number of the form prefix-17 gives 17. A
                                        // number with no dash or a non-numeric part throws, which
                                        // sends control to the catch below.
                                        int idSueldos = Convert.ToInt32(_cbtes.FirstOrDefault(c => c.ID_CBTE == cbte.ID_CBTE).NO_CBTE.Split('-')[1]);
                                        foreach (var liq in context.liquidacion.Where(s => s.id == idSueldos).ToList())
                                        {
                                            liq.comprobantes_generados = false;
                                        }
                                    }
                                }
                            }

                            // The message is chosen from the anulado flag of the received line.
                            aRetornar.Add(new proveed_cbtes_detalle { ID_CBTE = cbte.ID_CBTE, NO_LINEA = cbte.NO_LINEA, anulado = cbte.anulado, DS_CBTE_DETALLE = cbte.anulado ? "Comprobante anulado correctamente" : "Hubo un error al intentar anular el comprobante" });

                        }
                        context.SaveChanges();
                        // Commit happens only after all lines have been processed and saved
                        // together.
                        transaction.Commit();
                        return aRetornar;
                    }
                }
            }
            catch (Exception)
            {
                // Nothing was saved, so no line is reported as voided.
                return aRetornar.Select(a => new proveed_cbtes_detalle { ID_CBTE = a.ID_CBTE, NO_LINEA = a.NO_LINEA, anulado = false, DS_CBTE_DETALLE = "Hubo un error al intentar anular el comprobante" }).ToList();
            }
        }

        /// <summary>
        /// Lists the movements applied to one voucher line, each with its amount, date, user name
        /// and period. Which movements qualify, and where the amount comes from, depend on tipo.
        /// </summary>
        public IList<TMovimientoVario> ObtenerMovimientosComprobanteProveedor(string schema, int tipo, int id, int linea)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                List<TMovimientoVario> aRetornar = new List<TMovimientoVario>();
                // For tipo Comprobantes only movement rows with aplicacionPago 40 qualify; any
                // other tipo asks for -1.
                var aPago = tipo == (int)TipoImputacion.Comprobantes ? 40 : -1;
                // Only non-voided rows of type compra_remito_mayordisponible for this voucher line
                // are read. tipo 2 selects exactly the rows whose idSubrubro is -1, and any other
                // tipo excludes those rows.
                foreach (movimientos_detalle det in context.movimientos_detalle.Where(d => d.idCbteDetalle == id
                                                                            && d.noLineaDetalle == linea
                                                                            && !(d.anulado ?? false)
                                                                            && d.aplicacionPago == aPago
                                                                            && d.movimientos.tipoDoc == (int)TipoMovimiento.compra_remito_mayordisponible
                                                                            && (tipo == 2) == (d.idSubrubro == -1)).ToList())
                {
                    TMovimientoVario agregar = new TMovimientoVario();
                    agregar.IdCbteDetalle = det.idCbteDetalle;
                    agregar.LineaDetalle = det.noLineaDetalle;
                    agregar.IdMovimiento = det.idMovimiento;
                    agregar.Linea = det.nroLinea;
                    agregar.Importe = det.importe;
                    if (tipo == (int)TipoImputacion.Comprobantes)
                    {
                        // For tipo Comprobantes the amount shown is the negated amount of the
                        // movement row whose idMovimiento equals this row's idValor.
                        var mov = context.movimientos_detalle.FirstOrDefault(d => d.idMovimiento == det.idValor);
                        agregar.Importe = -mov.importe;
                    }

                    var movi = context.movimientos.FirstOrDefault(m => m.id == det.idMovimiento);
                    if (movi != null)
                    {
                        agregar.Fecha = movi.fecha;
                        // Date and description come from the movement header; the description is
                        // the user name of whoever recorded it.
                        agregar.Descripcion = context.usuarios.FirstOrDefault(u => u.ID_USUARIO == movi.idUsuario).DS_USUARIO;
                    }

                    if (tipo != 2)
                    {
                        // With a consortium, the period is the one whose apertura is before the
                        // date and whose cierre is after it, an open period using the current time
                        // as its end. Without a consortium, or for tipo 2, the period is the date
                        // as "yyyy-MM".
                        if ((det.idConsorcio ?? -1) > 0)
                            agregar.Periodo = context.periodos.FirstOrDefault(p => p.idConsorcio == det.idConsorcio && p.apertura < agregar.Fecha && (p.cierre ?? DateTime.Now) > agregar.Fecha).periodo;
                        else
                            agregar.Periodo = agregar.Fecha.ToString("yyyy-MM");
                    }
                    else
                    {
                        agregar.Periodo = agregar.Fecha.ToString("yyyy-MM");
                    }

                    aRetornar.Add(agregar);
                }
                return aRetornar;
            }
        }
        #endregion

        #region Pagos proveedores
        /// <summary>
        /// Builds the supplier-payment listing by adding joins and conditions to the query builder
        /// piece by piece. pagos_proveedor is inner joined, so a voucher appears once per payment
        /// record. The rows then go through the same consortium-claim filter as the voucher
        /// listing.
        /// </summary>
        public async Task<IList<IDictionary<string, object>>> CargarListadoPagosConsulta(string schema, int proveedor, int consorcio, bool anulados, DateTime? desde, DateTime? hasta, bool soloAcuenta)
        {
            var qbListado = new QueryBuilderListados("p");

            qbListado.AgregarColumna("p.DT_EMISION", "emision");
            qbListado.AgregarColumna("p.NO_CBTE", "nroCbte");
            qbListado.AgregarColumna("p.ID_CBTE", "idCbte");
            qbListado.AgregarColumna("pr.DS_PROVEED", "proveedor");
            qbListado.AgregarColumna("p.VL_TOTAL", "total");
            qbListado.AgregarColumna("p.VL_SALDO", "saldo");
            qbListado.AgregarColumna("p.DT_ALTA", "alta");
            qbListado.AgregarColumna("p.DT_VENCE", "vence");
            qbListado.AgregarColumna("'' as departamentos", "departamentos");
            qbListado.AgregarColumna("'' as fecha_vence_cheque", "fecha_vence_cheque");
            qbListado.AgregarColumna("'' as NRO_CHEQ", "NRO_CHEQ");
            // The deposit date comes from the movement linked through pp.idMovimiento; the left
            // join leaves it null when there is none.
            qbListado.AgregarColumna("movimientos.FECHA_DEPOSITO as fecha_deposito", "fecha_deposito");
            qbListado.AgregarColumna("if(p.LG_ANULADO = 1 or movimientos_anulados.Idanulado is not null, 'Anulado', '') as anulado");
            qbListado.AgregarColumna("pp.ID_PAGO_PROVEE", "id_pago_proveedor");


            qbListado.AgregarTabla("proveed_cbtes p");
            // Despite its name this variable holds join text: payments, group, supplier, movement
            // and a consortium derived table.
            string cond = "INNER JOIN pagos_proveedor pp ON pp.ID_CBTE = p.ID_CBTE left join liquida_grupos lg ON lg.id = pp.id_grupo inner join proveedores pr ON p.CD_PROVEEDOR = pr.CD_PROVEEDOR left join movimientos ON movimientos.id = pp.idMovimiento "
                        + " LEFT JOIN (select fb.idComprobante, gp.tipo from filtros_busqueda fb INNER JOIN grupo_propietario gp ON fb.idGrupo = gp.id where gp.tipo = 2 group by fb.idComprobante) consorcio on consorcio.idComprobante = p.ID_CBTE ";
            qbListado.SetSchema(schema);

            // Payments check voids against anulaciones rows with tipo 2, while the voucher listing
            // uses tipo 3.
            cond = cond + " left join (SELECT an.idAnulado FROM anulaciones an where an.tipo=2 group by idAnulado) movimientos_anulados on movimientos_anulados.Idanulado = p.ID_CBTE ";
            // With soloAcuenta, the join to per-voucher payment counts is added ahead of the main
            // joins, so only vouchers with at least one pagos_proveedor row remain.
            if (soloAcuenta)
                qbListado.AgregarJoin("INNER JOIN (SELECT pp.ID_CBTE, COUNT(pp.ID_PAGO_PROVEE) AS cantidadPagos FROM pagos_proveedor pp GROUP BY pp.ID_CBTE) CantPagos ON CantPagos.ID_CBTE = p.ID_CBTE");

            qbListado.AgregarJoin(cond);
            if (consorcio > 0)
            {
                qbListado.AgregarJoin("inner join proveed_cbtes_detalle pcbtes_detalle on pcbtes_detalle.ID_CBTE = p.ID_CBTE and pcbtes_detalle.no_linea = 0");
                qbListado.AgregarCondicion("pcbtes_detalle.CD_CONSORCIO = " + consorcio);
            }
            // Voided payments are hidden by the same two checks as in the voucher listing: the
            // LG_ANULADO flag and a matching anulaciones row.
            if (!anulados)
                qbListado.AgregarCondicion("(p.LG_ANULADO = 0 or p.LG_ANULADO is null) and movimientos_anulados.Idanulado is null");

            // Supplier and date filters are joined with AND here and passed to the builder as a
            // single condition, so " AND " is only added once something is already present.
            string condiciones = "";
            if (proveedor > 0)
                condiciones = "p.CD_PROVEEDOR = " + proveedor;
            if (desde != null)
            {
                if (condiciones.Length > 0)
                {
                    condiciones = condiciones + " AND ";
                }
                // Date bounds are exclusive on DT_ALTA and use the invariant culture, as in the
                // voucher listing.
                condiciones = condiciones + "p.DT_ALTA > '" + desde.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'";
            }
            if (hasta != null)
            {
                if (condiciones.Length > 0)
                {
                    condiciones = condiciones + " AND ";
                }
                condiciones = condiciones + "p.DT_ALTA < '" + hasta.Value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'";
            }

            qbListado.AgregarCondicion(condiciones);
            // Newest payment vouchers come first.
            qbListado.AgregarOrden("p.ID_CBTE Desc");


            string query = qbListado.ObtenerQuery();

            var json = await new ComprobanteDao(schema).ObtenerRegistrosJson(query);
            TransaccionDto transaccion = ObtenerTransaccion();
            var pagos_ = new List<IDictionary<string, object>>();

            foreach (var registro in json)
            {
                // Same rule as the voucher listing: the filter applies only when the caller holds
                // at least one "consorcios" claim, and then only rows for a claimed consortium are
                // returned.
                if (transaccion.Claims != null && transaccion.Claims.Exists(p => p.Tipo == "consorcios"))
                {
                    if (!transaccion.Claims.Exists(p => p.Tipo == "consorcios" && p.Id == (int)registro["CD_CONSORCIO"]))
                        continue;
                }

                pagos_.Add(registro);
            }

            return pagos_;
        }
        #endregion
    }
}
