/*
 * Data-access methods of the partial Service class for localities, cash movements, unidentified
 * bank movements and account and check balances, each working against the schema passed in. Every
 * method opens its own context through Modelo.ObtenerContexto and disposes it before returning, so
 * no state is shared between calls. Most reads are delegated to named database functions via
 * EjecutarFuncion or EjecutarFuncionEscalar with a parameter dictionary. MovimientosReporte builds
 * its totals by calling MovimientoDtallesReporte once per movement, and PasarALaAdministracion is
 * the one multi-step write, wrapped in a transaction.
 */
using ModeloDatos;
using ServicioDatos.Azure.Code;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Web.Configuration;
using Tipos;
using Microsoft.Data.Extensions;
using System.Linq.Expressions;
using NLog;
using Newtonsoft.Json.Converters;
using System.Data.Entity;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        

        #region Parámetros

        /// <summary>
        /// Creates a locality when idLocalidad is -1, otherwise updates the existing one, and
        /// returns its CD_LOCALIDAD. Any exception, including the one raised when no locality has
        /// the given id, is swallowed and reported as -1, so callers cannot tell a failed save from
        /// a new-record request.
        /// </summary>
        public Int32 GuardarLocalidad(String schema, Int32 idProvincia, Int32 idLocalidad, String nombre, String abreviatura)
        {
            try
            {
                using (ModeloDatosContext d = Modelo.ObtenerContexto(schema))
                {
                    var localidad = new ModeloDatos.localidades();
                    // For an update, the fresh instance is replaced by the tracked entity, so
                    // SaveChanges issues an UPDATE rather than an INSERT.
                    if (idLocalidad != -1)
                        localidad = d.localidades.FirstOrDefault(l => l.CD_LOCALIDAD == idLocalidad);
                    localidad.CD_PROVINCIA = idProvincia;
                    localidad.DS_LOCALIDAD = nombre;
                    localidad.DS_LOCALIDAD_ABREVIATURA = abreviatura;
                    if (idLocalidad == -1)
                        d.localidades.Add(localidad);
                    d.SaveChanges();
                    // After SaveChanges on an insert, the generated key has been written back into
                    // the entity, so the new id is returned.
                    return localidad.CD_LOCALIDAD;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }
        

        public IList<MovimientoReporte> MovimientosReporte(String schema, Int32[] idMovimientos)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Keeps only the movements whose id is in idMovimientos; an empty array yields an
                // empty list.
                var movimientos = contexto.movimientos.WhereIn(m => m.id, idMovimientos);
                // The projection runs in the database, with caja and usuario names looked up as
                // subqueries. Total is left at 0 here because the detail sum comes from a database
                // function that must run after the rows are materialized by the first ToList.
                return movimientos.Select(movimiento => new MovimientoReporte()
                {
                    Anulado = movimiento.anulado,
                    Caja = contexto.cajas.FirstOrDefault(c => c.ID_CAJA == movimiento.idCaja).DS_CAJA,
                    Descripcion = movimiento.descripcion,
                    Fecha = movimiento.fecha,
                    Id = movimiento.id,
                    Tipo = (movimiento.tipo == (int)TipoMovimiento.TipoDebito) ? "Ingreso" : "Egreso",
                    Total = 0,
                    Usuario = contexto.usuarios.FirstOrDefault(u => u.ID_USUARIO == movimiento.idUsuario).DS_USUARIO
                }).ToList().Select(m =>
                {
                    // Issues one extra query per movement through MovimientoDtallesReporte, each
                    // with its own context; a movement with no detail rows keeps a total of 0.
                    m.Total = MovimientoDtallesReporte(schema, m.Id).Sum(d => d.Importe);
                    return m;
                }).ToList();
            }
        }

        /// <summary>
        /// Returns the detail lines of one movement as produced by the detalles_movimiento database
        /// function; MovimientosReporte sums their Importe to get each movement's total.
        /// </summary>
        public IList<MovimientoDetalleReporte> MovimientoDtallesReporte(String schema, Int32 idMovimiento)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var datos = contexto.EjecutarFuncion<MovimientoDetalleReporte>("detalles_movimiento",
                    new Dictionary<string, object>()
                    {
                        {
                            "id_movimiento",
                            idMovimiento
                        }
                    },
                true, false);
                return datos.ToList();
            }
        }

        #region Pagos y Cobranzas


        /// <summary>
        /// Asks the puede_revertir_periodo function whether the consortium's period can be
        /// reverted; the parameter names must match the function's argument names exactly as
        /// written.
        /// </summary>
        public bool ConsorcioPuedeRevertirPeriodo(String schema, Int32 idConsorcio, String idPeriodo)
        {
            using (ModeloDatosContext d = Modelo.ObtenerContexto(schema))
            {
                return d.EjecutarFuncionEscalar<Boolean>("puede_revertir_periodo", new Dictionary<string, object>()
                {
                    {
                        "idconsorio",
                        idConsorcio
                    },
                    {
                        "periodo",
                        idPeriodo
                    }
                });
            }
        }

        /// <summary>
        /// Returns how the amount is split by the prorrateo_gastos_edis function for the account
        /// and date range.
        /// </summary>
        public IList<ProrrateoGastosEdi> ProrratearGastosEdis(String schema, Decimal monto, Int32 idCuenta, DateTime desde, DateTime hasta)
        {
            // Switches the current thread to the invariant culture so culture-sensitive formatting
            // of the decimal and dates does not depend on the server locale; it is not restored
            // afterwards.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            using (ModeloDatosContext d = Modelo.ObtenerContexto(schema))
            {
                return d.EjecutarFuncion<ProrrateoGastosEdi>("prorrateo_gastos_edis", new Dictionary<string, object>()
                {
                    {
                        "monto",
                        monto
                    },
                    {
                        "cuenta",
                        idCuenta
                    },
                    {
                        "desde",
                        desde
                    },
                    {
                        "hasta",
                        hasta
                    }
                }, true, false).ToList();
            }
        }        


        /// <summary>
        /// Lists unidentified bank movements through a database function; each nullable filter is
        /// passed through as-is, so a null argument reaches the function as a null parameter rather
        /// than being dropped.
        /// </summary>
        public IList<TMovimientoBancarioSinIdentificar> ListadoMovimientosBancariosSinIdentificar(string schema, bool? soloNoAplicados, DateTime? altaDesde, DateTime? altaHasta, DateTime? aplicadoDesde, DateTime? aplicadoHasta, int? idUsuario, string cdBanco, int? idCuenta, decimal? entreDesde, decimal? entreHasta)
        {

            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            using (ModeloDatosContext ctx = Modelo.ObtenerContexto(schema))
            {
                return ctx.EjecutarFuncion<TMovimientoBancarioSinIdentificar>("listado_movimientos_bancarios_sin_identificar", new Dictionary<string, object>()
                {
                    {
                        "mostrar",
                        soloNoAplicados
                    },
                    {
                        "alta_desde",
                        altaDesde
                    },
                    {
                        "alta_hasta",
                        altaHasta
                    },
                    {
                        "aplicado_desde",
                        aplicadoDesde
                    },
                    {
                        "aplicado_hasta",
                        aplicadoHasta
                    },
                    {
                        "id_usuario",
                        idUsuario
                    },
                    {
                        "cd_banco",
                        cdBanco
                    },
                    {
                        "id_cuenta",
                        idCuenta
                    },
                    {
                        "entre_desde",
                        entreDesde
                    },
                    {
                        "entre_hasta",
                        entreHasta
                    }
                }, true, false).ToList();
            }
        }

        /// <summary>
        /// Moves an unidentified bank movement to the administration: it creates an offsetting
        /// administration movement with one detail line, relinks the original line-0 detail to it
        /// and marks the movement's conciliation as reconciled. Returns true only after commit.
        /// </summary>
        public bool PasarALaAdministracion(String schema, int idMovimiento, int idUsuario, int idCaja)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            using (ModeloDatosContext d = Modelo.ObtenerContexto(schema))
            {
                // ReadCommitted transaction so both SaveChanges calls commit together; on any
                // exception the catch returns false, and disposing the uncommitted transaction
                // rolls back the first insert.
                using (var trans = d.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                    try
                    {
                        // A missing movement makes movimiento.total throw below, so an unknown id
                        // ends in false.
                        ModeloDatos.movimientos movimiento = d.movimientos.FirstOrDefault(m => m.id == idMovimiento);
                        ModeloDatos.movimientos_detalle movimiento_detalle = d.movimientos_detalle.FirstOrDefault(dd => dd.idMovimiento == idMovimiento && dd.nroLinea == 0);
                        ModeloDatos.conciliaciones conciliacion = d.conciliaciones.FirstOrDefault(c => c.idMovimiento == idMovimiento);
                        // The new movement copies the original total. idPeriodoCaja uses "yyyy-MM"
                        // under the invariant culture set above, giving a four-digit year, a dash
                        // and a two-digit month.
                        ModeloDatos.movimientos movimiento_adm = new movimientos() {
                            anulado = false,
                            descripcion = String.Format("Pasaje a la administración de movimiento bancario sin identificar"),
                            fecha = DateTime.Now,
                            fechaAlta = DateTime.Now,
                            idCaja = idCaja,
                            idDoc = -1,
                            idPeriodoCaja = DateTime.Now.ToString("yyyy-MM"),
                            idUsuario = idUsuario,
                            tipo = (int)TipoMovimiento.TipoDebito,
                            tipoDoc = (int)ETipoDocumento.MOVIMIENTOS_VARIOS_COBRO,
                            total = movimiento.total
                        };
                        // creo movimiento de administración
                        d.movimientos.Add(movimiento_adm);
                        // This save must come first because the generated movimiento_adm.id is
                        // needed by the new detail and by the relinked original detail.
                        d.SaveChanges();
                        var detalle_adm = new movimientos_detalle() {
                            aplicacionPago = -1,
                            idCbteDetalle = 1,
                            idConcepto = -1,
                            idConsorcio = 0,
                            idMovimiento = movimiento_adm.id,
                            idPeriodo = DateTime.Now.ToString("yyyy-MM"),
                            idProveedor = -1,
                            idRecibo = -1,
                            idSubrubro = -10,
                            idUnidad = "00-000",
                            descripcion = String.Format("Pasaje a la administración de movimiento bancario sin identificar"),
                            idValor = -1,
                            importe = movimiento.total,
                            noLineaDetalle = -1,
                            nroLinea = 0
                        };
                        // agrego detalle de movimiento en ADM
                        d.movimientos_detalle.Add(detalle_adm); 
                        // Points the original detail at the administration movement through
                        // idCbteDetalle and idRecibo; a missing line-0 detail throws here and the
                        // method returns false.
                        movimiento_detalle.idConsorcio = -1;
                        movimiento_detalle.idCbteDetalle = movimiento_adm.id;
                        movimiento_detalle.idRecibo = movimiento_adm.id; 
                        // When the movement has no conciliation row, one is created for its period
                        // so it can be marked reconciled in the same save.
                        if (conciliacion == null)
                        {
                            conciliacion = new conciliaciones() { idMovimiento = movimiento_detalle.idMovimiento, idPeriodo = movimiento_detalle.idPeriodo, id_valor = "" };
                            d.conciliaciones.Add(conciliacion);
                        }
                        conciliacion.fecha = DateTime.Now;
                        conciliacion.conciliado = true;
                        conciliacion.comentario = String.Format("Conciliado mediante pasaje a la administración.");
                        d.SaveChanges();
                        trans.Commit();
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
            }
        }

        #region Cuentas y su saldo

        /// <summary>
        /// Balance of the account before the given period, from the SaldoAnteriorCuenta database
        /// function.
        /// </summary>
        public Decimal SaldoAnteriorCuentaPeriodo(String schema, Int32 idCuenta, String idPeriodo)
        {
            using (ModeloDatosContext d = Modelo.ObtenerContexto(schema))
            {
                return d.EjecutarFuncionEscalar<Decimal>("SaldoAnteriorCuenta", new Dictionary<string, object>()
                {
                    {
                        "cuenta",
                        idCuenta
                    },
                    {
                        "periodo",
                        idPeriodo
                    }
                });
            }
        }

        /// <summary>
        /// Same SaldoAnteriorCuenta function as the period variant, but the second argument is a
        /// date under the name _fecha instead of a period string under periodo.
        /// </summary>
        public Decimal SaldoAnteriorCuenta(String schema, Int32 idCuenta, DateTime fecha)
        {
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            using (ModeloDatosContext d = Modelo.ObtenerContexto(schema))
            {
                return d.EjecutarFuncionEscalar<Decimal>("SaldoAnteriorCuenta", new Dictionary<string, object>()
                {
                    {
                        "cuenta",
                        idCuenta
                    },
                    {
                        "_fecha",
                        fecha
                    }
                });
            }
        }

        #endregion

        #region Valores (cheques)


        /// <summary>
        /// Returns the SaldoValor function result for the valor at the given date within one cash
        /// box; the string valor is passed unchanged.
        /// </summary>
        public Decimal SaldoValor(String schema, String valor, DateTime fecha, Int32 idCaja)
        {
            using (ModeloDatosContext d = Modelo.ObtenerContexto(schema))
            {
                return d.EjecutarFuncionEscalar<Decimal>("SaldoValor", new Dictionary<string, object>()
                {
                    {
                        "valor",
                        valor
                    },
                    {
                        "p_fecha",
                        fecha
                    },
                    {
                        "id_caja",
                        idCaja
                    }
                });
            }
        }

        #endregion


        #endregion

        #endregion
    }
}
