/*
 * Serves reads and writes for insurance records, unions, pay-slip headers, unit balances and unit
 * lists, each against the Entity Framework context that Modelo.ObtenerContexto returns for the
 * given schema. Every method opens its own context and disposes it before returning, so calls
 * share no state and need no order. Periods are "yyyy-MM" strings and are compared as strings,
 * which keeps chronological order because the format is fixed-width. Several save methods signal
 * failure with -1 or a message instead of throwing.
 */
using ModeloDatos;
using ModeloDatos.Tipos;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.ServiceModel.Activation;
using ServicioDatos.Azure.Code;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Transactions;
using System.Data.Entity.Core.Objects;
using System.Data;
using Newtonsoft.Json;
using System.Globalization;
using System.Threading;
using Npgsql;
using Tipos.Tipos;
using System.ServiceModel;


namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        /// <summary>
        /// An id of -1 inserts seg as a new row; any other id copies seg's scalar values onto the
        /// stored row. Returns the id read from seg after SaveChanges, or -1 when no row has that
        /// id or when any exception is raised, so callers cannot tell a missing row from a failed
        /// save.
        /// </summary>
        public int GuardarSeguro(string schema, seguros seg)
       {
            try
            {
                using (var ctx = Modelo.ObtenerContexto(schema))
                {
                    if (seg.id == -1) ctx.seguros.Add(seg);
                    else
                    {
                        var _seguro = ctx.seguros.FirstOrDefault(s => s.id == seg.id);
                        if (_seguro != null)
                            ctx.Entry(_seguro).CurrentValues.SetValues(seg);
                        else
                            return -1;
                    }
                    ctx.SaveChanges();
                    return seg.id;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

       public IList<ComboItem> SindicatosCombos(string schema)
       {
            using (var ctx = Modelo.ObtenerContexto(schema)) {
                // If no administration row has nombreDb equal to the schema, reading .id throws
                // before the union query runs.
                int _idA = ctx.administraciones.FirstOrDefault(a => a.nombreDb == schema).id;
                // Only active unions with a positive id are offered, so rows with an id of zero or
                // below never appear in the combo.
                return ctx.sindicatos.Where(sindicato => sindicato.id > 0 && sindicato.activo == true)
                    .Select(sindicato => new ComboItem
                    {
                        Activo = true,
                        ID = sindicato.id,
                        Nombre = sindicato.nombre
                    }).ToList();
            }
        }

       public IList<sindicatos> ListadoSindicatos(string schema, bool mostrarNinguno)
       {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                try
                {
                    int _idAdmin = ctx.administraciones.FirstOrDefault(a => a.nombreDb == schema).id;
                    // Traced by case: with mostrarNinguno true every row is returned, including
                    // non-positive ids; with it false the inner alternative evaluates to true, so
                    // the filter reduces to sindicato.id > 0.
                    return ctx.sindicatos.Where(sindicato => mostrarNinguno ? true : (sindicato.id > 0 && ((mostrarNinguno ? (sindicato.id < 0) : true) || sindicato.id_administracion == _idAdmin))).ToList();
                }
                catch (Exception e2)
                {
                    // Rethrows the wrapped exception when there is one, so the caller sees the
                    // provider error rather than the outer Entity Framework exception.
                    throw e2.InnerException != null ? e2.InnerException : e2;
                }
                
            }
        }

        public sindicatos CargarSindicato(string schema, int idSindicato)
        {
            using (var ctx = Modelo.ObtenerContexto(schema)) {
                // First throws when no union has this id; callers get an exception, not null.
                return ctx.sindicatos.First(c => c.id == idSindicato);
            }
        }

        /// <summary>
        /// An idSindicato of -1 creates a union and sets id_administracion; editing an existing
        /// union changes only nombre, sigla and activo, leaving its administration as stored. A
        /// missing id makes First throw, which the catch turns into -1, the same value returned for
        /// any failed save.
        /// </summary>
        public int GuardarSindicato(string schema, int idSindicato, string sigla, string nombre, bool activo, int id_administracion)
        {
            try
            {
                using (var ctx = Modelo.ObtenerContexto(schema))
                {
                    sindicatos _s;
                    if (idSindicato == -1)
                    {
                        _s = new sindicatos() { id = idSindicato, nombre = nombre, sigla = sigla, activo = activo, id_administracion = id_administracion};
                        ctx.sindicatos.Add(_s);
                    }
                    else
                    {
                        _s = ctx.sindicatos.First(c => c.id == idSindicato);
                        _s.nombre = nombre;
                        _s.sigla = sigla;
                        _s.activo = activo;
                    }
                    ctx.SaveChanges();
                    return _s.id;
                }
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns a fixed string and ignores schema.
        /// </summary>
        public string Test(string schema)
        {
            return "Hola che";
        }

        /// <summary>
        /// Same -1 convention as GuardarSindicato, but the whole entity is handed to
        /// Modelo.AttachAsModified for updates, and the result is a message string that carries the
        /// exception text on failure.
        /// </summary>
        public string GuardarSindicatoOriginal(string schema, sindicatos sindicato)
        {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                try
                {
                    if (sindicato.id == -1) ctx.sindicatos.Add(sindicato);
                    else Modelo.AttachAsModified(ctx.sindicatos, sindicato);
                    ctx.SaveChanges();
                    return "Sindicato guardado correctamente.";
                }
                catch (Exception e2)
                {
                    return "Hubo un error al guardar el sindicato. " + e2.Message;
                }
            }
        }


        /// <summary>
        /// Three outcomes: false when the union does not exist or the delete fails, null when at
        /// least one convenio still references it, and true after a successful delete.
        /// </summary>
        public bool? EliminarSindicato(string schema, int idSindicato)
        {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                sindicatos _s = ctx.sindicatos.FirstOrDefault(s => s.id == idSindicato);
                if (_s == null) return false;

                var _c = ctx.convenios.FirstOrDefault(c => c.id_sindicato == idSindicato);
                if(_c != null)
                {
                    return null;
                }
                try
                {
                    ctx.sindicatos.Remove(_s);
                    ctx.SaveChanges();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public TEncabezadoReciboSueldo EncabezadoReciboSueldo(string schema, int idAdministracion, int idProveedor, int idConsorcio, string idPeriodo)
        {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                var _proveed = ctx.proveed.FirstOrDefault(p => p.CD_PROVEEDOR == idProveedor);
                var _consorcio = ctx.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == idConsorcio);
                // Only an active relation with id_administracion 0 is used; the idAdministracion
                // parameter plays no part in these lookups.
                var _relacion = ctx.relaciones.FirstOrDefault(r => r.id_consorcio == idConsorcio && r.id_empleado == idProveedor && r.activa == true && r.id_administracion == 0);
                // The convenio and obra social are found through the relation, so if proveedor,
                // consorcio or relacion is missing, the code that follows throws instead of
                // returning a partial header.
                var _convenio = ctx.convenios.FirstOrDefault(v => v.id == _relacion.id_convenio);
                var _obraSocial = ctx.obras_sociales.FirstOrDefault(o => o.id == _relacion.id_obra_social);
                
                TEncabezadoReciboSueldo _enc = new TEncabezadoReciboSueldo();
                _enc.IdConsorcio = _consorcio.CD_CONSORCIO;
                _enc.NombreConsorcio = _consorcio.DS_CONSORCIO_NOMBRE;
                _enc.RazonSocialConsorcio = _consorcio.DS_CONSORCIO_DESCRIPCION;
                _enc.CuitConsorcio = _consorcio.DS_CONSORCIO_CUIT;
                _enc.DomicilioConsorcio = _consorcio.DS_CONSORCIO_DIRECCION;
                // UltimoDeposito and AfjpProveedor are always sent as empty strings.
                _enc.UltimoDeposito = "";
                _enc.Periodo = idPeriodo;
                _enc.IdProveedor = _proveed.CD_PROVEEDOR;
                _enc.NombreProveedor = _proveed.DS_PROVEED_NOMBRE;
                _enc.CalificacionProfesionalProveedor = _convenio.numero;
                _enc.ObraSocialProveedor = _obraSocial.nombre;
                _enc.AfjpProveedor = "";
                _enc.CuitProveedor = _proveed.DS_PROVEED_CUIT;
                // fecha_ingreso must hold a value, or .Value throws; only its DateTime part is
                // kept.
                _enc.FechaIngreso = _relacion.fecha_ingreso.Value.DateTime;

                return _enc;
            }
        }

        /// <summary>
        /// Walks back month by month from idPeriodo to the earliest period in which the unit's
        /// balance from before the period opened is zero. Example: unit "12-003", period "2023-03":
        /// consortium 12 is used; if the balance at one millisecond before the opening of 2023-03
        /// is nonzero, the method recurses with "2023-02", and so on. If the walk reaches a month
        /// with no period row, periodo is null and reading apertura throws.
        /// </summary>
        private periodos ObtenerPeriodoInicialDeuda(string schema, string idUnidad, string idPeriodo)
        {
            // Sets number and date formatting for the parsing and the "yyyy-MM" output below; the
            // setting stays on the thread after the method returns.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // The consortium id is the part of the unit id before the first '-', and it must parse
            // as an integer.
            int idConsorcio = Convert.ToInt32(idUnidad.Split('-')[0]);            
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                var periodo = ctx.periodos.FirstOrDefault(p => p.periodo == idPeriodo && p.idConsorcio == idConsorcio);
                // Asks the store function SaldoAnteriorUnidad for the balance at one millisecond
                // before this period opens.
                if (Modelo.EjecutarFuncionEscalar<decimal>(ctx, "SaldoAnteriorUnidad", new Dictionary<string, object> { { "unidad", idUnidad }, { "fecha", periodo.apertura.AddMilliseconds(-1) } }, true, false) != 0)
                {
                    // Builds the first day of the month from the "yyyy-MM" parts, so subtracting a
                    // month rolls over the year correctly, e.g. "2023-01" becomes "2022-12".
                    DateTime _tmp = new DateTime(Convert.ToInt32(idPeriodo.Split('-')[0]), Convert.ToInt32(idPeriodo.Split('-')[1]), 1);
                    _tmp = _tmp.AddMonths(-1);
                    return ObtenerPeriodoInicialDeuda(schema, idUnidad, _tmp.ToString("yyyy-MM"));
                }

                return periodo;
            }
        }

        /// <summary>
        /// Lists what a unit still owes up to and including idPeriodo: a line for on-account
        /// payments in the period, a line for unapplied earlier on-account payments, and one line
        /// per voucher with an open balance. All source rows are loaded once and then filtered in
        /// memory.
        /// </summary>
        public ICollection<Tipos.Tipos.LineaSaldoPeriodoDTO> ComposicionSaldoPeriodo(string schema, string idUnidad, string idPeriodo, bool esInteres)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            using(var ctx = Modelo.ObtenerContexto(schema))
            {
                
                // Excludes voided rows and takes everything up to and including idPeriodo; string
                // ordering of "yyyy-MM" matches calendar order.
                List<unidades_recibos> _recibos = ctx.unidades_recibos.Where(r => r.ID_UNIDAD == idUnidad && r.LG_ANULADO == false && string.Compare(r.ID_PERIODO_CAJA, idPeriodo, true) <= 0).ToList();
                List<unidades_cbtes> _comprobantes = ctx.unidades_cbtes.Where(c => c.ID_UNIDAD == idUnidad && c.LG_ANULADO == false && string.Compare(c.ID_PERIODO, idPeriodo, true) <= 0).ToList();
                List<movimientos_detalle> _movimientos = ctx.movimientos_detalle.Where(m => m.idUnidad == idUnidad && m.anulado == false && string.Compare(m.idPeriodo, idPeriodo, true) <= 0).ToList();
                List<intereses> _intereses = ctx.intereses.Where(i => i.idUnidad == idUnidad && string.Compare(i.idPeriodo, idPeriodo, true) <= 0).ToList();
                // For an interest calculation, the data is cut to the state just before the
                // interest payment of this period: a movement detail with aplicacionPago 8 whose
                // descripcion holds the period.
                if(esInteres)
                {
                    movimientos_detalle _movDet = _movimientos.FirstOrDefault(m => m.aplicacionPago == 8 && m.descripcion == idPeriodo);
                    if (_movDet != null)
                    {
                        movimientos _mov = ctx.movimientos.FirstOrDefault(m => m.id == _movDet.idMovimiento);
                        // Receipts, vouchers and movements are each cut by their own key, that is
                        // by receipt id, voucher date and movement id, relative to that payment.
                        _recibos = _recibos.Where(r => r.ID_RECIBO < _movDet.idRecibo).ToList();
                        _comprobantes = _comprobantes.Where(c => c.DT_ALTA < _mov.fecha).ToList();
                        _movimientos = _movimientos.Where(m => m.idMovimiento < _mov.id).ToList();
                    }
                }

                List<LineaSaldoPeriodoDTO> _ret = new List<LineaSaldoPeriodoDTO>();


                // Movements with aplicacionPago -10 are on-account payments, and their importe is
                // negated, e.g. details of -300 and -200 in this period give a total of 500.
                var pagoACuentaTotal = Convert.ToDecimal(_movimientos.Where(m => m.aplicacionPago == -10 && m.idPeriodo == idPeriodo).Sum(m => -m.importe));
                // The same sum, taken over all periods before idPeriodo.
                var pagoACuentaAnterior = Convert.ToDecimal(_movimientos.Where(m => m.aplicacionPago == -10 && string.Compare(m.idPeriodo, idPeriodo, true) < 0).Sum(m => -m.importe));
                if (pagoACuentaTotal != 0)
                {
                    LineaSaldoPeriodoDTO _pa = new LineaSaldoPeriodoDTO() { Detalle = "Pago a cuenta", Periodo = idPeriodo, FechaEmision = DateTime.Now, InteresAnterior = 0, Interes = 0, Total = pagoACuentaTotal, Saldo = pagoACuentaTotal };
                    // Lines are added only when the amount is nonzero after rounding to two
                    // decimals.
                    if (Math.Round(_pa.Saldo, 2) != 0) _ret.Add(_pa);
                }

                if (pagoACuentaAnterior != 0)
                {
                    // Movements with aplicacionPago -11 up to the period are subtracted from the
                    // earlier on-account total, e.g. 1000 earlier with -11 details summing 400
                    // leaves 600.
                    var _movsPagoACuentaAnteriores = _movimientos.Where(m => m.aplicacionPago == -11 && string.Compare(m.idPeriodo, idPeriodo, true) <= 0).ToList();
                    var _pagado = Convert.ToDecimal(_movsPagoACuentaAnteriores.Sum(m => m.importe));
                    pagoACuentaAnterior -= _pagado;
                    // The period is the earliest -11 period, or "0000-00" when there is none. The
                    // date is one day before the earliest voucher date, where a missing DT_ALTA
                    // counts as now; with no vouchers at all, that Min throws.
                    LineaSaldoPeriodoDTO _pa = new LineaSaldoPeriodoDTO() { Detalle = "Pago a cuenta", Periodo = _movsPagoACuentaAnteriores.Min(m => m.idPeriodo) ?? "0000-00", FechaEmision = _comprobantes.Min(c => c.DT_ALTA ?? DateTime.Now).AddDays(-1), InteresAnterior = 0, Interes = 0, Total = pagoACuentaAnterior, Saldo = pagoACuentaAnterior };
                    if (Math.Round(_pa.Saldo, 2) != 0) _ret.Add(_pa);

                }

                // Example: total 1000; linked payments 600, of which 50 is interest (code 8) with
                // an earlier period; earlier interest 80; current interest 20. That gives
                // _saldoCbte 1000-600+80=480, Saldo 500, capital 1000-550=450, unpaid earlier
                // interest 30 and current interest 20, and 450+30+20 equals 500.
                foreach (var comprobante in _comprobantes)
                {
                    decimal _interesesAnteriores = Convert.ToDecimal(_intereses.Where(i => i.idCbte == comprobante.ID_CBTE && string.Compare(i.alPeriodo, idPeriodo, true) < 0).Sum(i => i.interes));
                    decimal _interesesActuales = Convert.ToDecimal(_intereses.Where(i => i.idCbte == comprobante.ID_CBTE && i.alPeriodo == idPeriodo).Sum(i => i.interes));
                    decimal _tot = Convert.ToDecimal(comprobante.VL_TOTAL);
                    // On-account movements (-10) are left out here because they are reported
                    // separately above.
                    List<movimientos_detalle> _movDet = _movimientos.Where(m => m.idCbteDetalle == comprobante.ID_CBTE && m.aplicacionPago != -10).ToList();
                    decimal _pagos = Convert.ToDecimal(_movDet.Sum(m => m.importe));
                    decimal _impagoIntAnteriores = _interesesAnteriores - Convert.ToDecimal(_movDet.Where(m => m.aplicacionPago == 8 && string.Compare(m.descripcion, idPeriodo, true) < 0).Sum(m => m.importe));
                    decimal _impagoIntActual = _interesesActuales - Convert.ToDecimal(_movDet.Where(m => m.aplicacionPago == 8 && m.descripcion == idPeriodo).Sum(m => m.importe));
                    decimal _saldoCbte = Convert.ToDecimal(Math.Round(_tot - _pagos + _interesesAnteriores, 2));
                    var _sinIntereses = _movDet.Where(m => m.aplicacionPago != 8).Sum(m => m.importe);
                    decimal _saldoCapital = Math.Round(_tot - _sinIntereses, 2);
                    // Vouchers with a negative concept other than -10 report no capital balance.
                    if (comprobante.idConcepto < 0 && comprobante.idConcepto != -10) _saldoCapital = 0;

                    // A voucher whose balance before current interest rounds to zero is skipped,
                    // even when interest for the current period exists.
                    if (Math.Round(_saldoCbte, 2) != 0)
                    {
                        LineaSaldoPeriodoDTO _lsp = new LineaSaldoPeriodoDTO()
                        {
                            Detalle = comprobante.DS_CBTE_DETALLE,
                            Periodo = comprobante.ID_PERIODO,
                            FechaEmision = comprobante.DT_ALTA ?? DateTime.Now,
                            InteresAnterior = _impagoIntAnteriores,
                            Interes = _impagoIntActual,
                            Total = _tot,
                            Saldo = _saldoCbte + _interesesActuales,
                            SaldoCapital = _saldoCapital
                        };

                        if (Math.Round(_lsp.Saldo, 2) != 0) _ret.Add(_lsp);
                    }
                }


                return _ret;
            }
        }

        /// <summary>
        /// Returns null when UnidadesCombos yields null. The print marker "__-___" is inserted at
        /// index 1 when mostrarTodas is set and the list is not empty, and at index 0 otherwise.
        /// </summary>
        public IList<ComboItemStr> ComboUnidades(string schema, int idConsorcio, bool mostrarTodas, bool mostrarNinguna, bool mostrarImpresion = false)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                var l = ctx.UnidadesCombos(idConsorcio, mostrarTodas, mostrarNinguna)?.ToList();
                if (mostrarImpresion && l != null)
                    l.Insert((mostrarTodas && l?.Count > 0 ? 1 : 0), new ComboItemStr() { ID = "__-___", Nombre = ("[Configuradas para impresion]") });
                return l;
            }
        }


        public IList<UnidadesListado> UnidadesListadoBasico(string schema, int idConsorcio, bool mostrarTodas)
        {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                // Nombre reads number, '-', floor and letter, then "; " and the settlement name,
                // e.g. "5-3B; Owner", with "Sin especificar" when the name is null. The list is
                // sorted by that text.
                var _u = ctx.unidades.Where(unidad => unidad.CD_CONSORCIO == idConsorcio).Select(unidad => 
                    new UnidadesListado
                    { 
                        ID = unidad.ID_UNIDAD,
                        Nombre = unidad.NO_UNIDAD + "-" + (unidad.DS_PISO != null ? unidad.DS_PISO : "") + (unidad.DS_LETRA != null ? unidad.DS_LETRA : "") + "; " + (unidad.DS_LIQUIDACION_NOMBRE != null ? unidad.DS_LIQUIDACION_NOMBRE : "Sin especificar"),
                        Mail = unidad.DS_PROPIETARIO_MAIL,
                        Propietario = unidad.DS_LIQUIDACION_NOMBRE
                    }).OrderBy(u => u.Nombre).ToList<UnidadesListado>();

                // "[Todas]" with ID "00-000" is inserted after sorting, so it always comes first.
                if (mostrarTodas)
                {
                    _u.Insert(0, new UnidadesListado { ID = "00-000", Nombre = "[Todas]", Propietario = "", Mail = "" });
                }

                return _u;
            }
        }
    }

}
