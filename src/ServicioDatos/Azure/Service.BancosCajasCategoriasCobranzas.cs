/*
 * Reads and saves bank accounts, cajas and categories, and fetches collection data, each call
 * against the context that Modelo.ObtenerContexto returns for the given schema. Each method opens
 * its own context, runs one query or save, and disposes it, so calls share no state and can run in
 * any order. The save methods upsert: they look the row up by key, then add it or update it, and
 * call SaveChanges last. Some save and delete methods turn caught exceptions into return codes.
 * The cobranza methods call database functions by name through Modelo.EjecutarFuncion with named
 * parameters and then adjust or collect the rows in memory.
 */
using Microsoft.ApplicationInsights;
using Microsoft.Data.Extensions;
using Npgsql;
using NLog;
using ModeloDatos;
using ModeloDatos.Tipos;
using ServicioDatos.Azure.Code;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web;
using Tipos;

namespace ServicioDatos.Azure
{
	public partial class Service : IService
    {
        /// <summary>
        /// Upsert by CD_BANCO_CUENTA: when no row has that key, the passed entity is added as new;
        /// otherwise its values are copied onto the loaded row. Any exception yields false, and
        /// since SaveChanges is the last step, nothing is written when an earlier step fails.
        /// </summary>
        public bool GuardarBancosCuentas(string schema, bancos_cuentas cuenta)
        {
            try
            {
                using (var ctx = Modelo.ObtenerContexto(schema))
                {
                    var c = ctx.bancos_cuentas.FirstOrDefault(x => x.CD_BANCO_CUENTA == cuenta.CD_BANCO_CUENTA);
                    if (c == null)
                    {
                        ctx.bancos_cuentas.Add(cuenta);
                    }
                    else
                    {
                        // SetValues copies scalar properties from cuenta onto the entity loaded
                        // just above, so the passed object is never attached and the context
                        // tracks a single instance for that key.
                        ctx.Entry(c).CurrentValues.SetValues(cuenta);
                    }
                    ctx.SaveChanges();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when no account has idCuenta.
        /// </summary>
        public bancos_cuentas CargarCuentaBancaria(string schema, int idCuenta)
        {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                return ctx.bancos_cuentas.FirstOrDefault(x => x.CD_BANCO_CUENTA == idCuenta);
            }
        }


        public IList<bancos_cuentas> ListaCuentasBancarias(string schema)
        {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                return ctx.bancos_cuentas.OrderBy(bc => bc.DS_BANCO_CUENTA_NOMBRE).ToList();
            }
        }

        /// <summary>
        /// Picks the first non-annulled account of the consorcio in DS_BANCO_CUENTA_NOMBRE order,
        /// so when a consorcio has several accounts the alphabetically first wins; null means none
        /// qualifies.
        /// </summary>
        public bancos_cuentas CargarCuentaBancariaDeConsorcio(string schema, int idConsorcio)
        {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                return ctx.bancos_cuentas.OrderBy(bc => bc.DS_BANCO_CUENTA_NOMBRE).Where(bc => bc.CD_CONSORCIO_ASOCIADO == idConsorcio && bc.LG_ANULADO == false).FirstOrDefault();
            }
        }


        #region Cajas

        public cajas CargarCaja(string schema, int idCaja)
        {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                return ctx.cajas.FirstOrDefault(x => x.ID_CAJA == idCaja);
            }
        }
        /// <summary>
        /// Same upsert pattern as GuardarBancosCuentas, keyed by ID_CAJA, returning false on any
        /// exception.
        /// </summary>
        public bool GuardarCaja(string schema, cajas caja)
        {
            try
            {
                using (var ctx = Modelo.ObtenerContexto(schema))
                {
                    var c = ctx.cajas.FirstOrDefault(x => x.ID_CAJA == caja.ID_CAJA);
                    if (c == null)
                    {
                        ctx.cajas.Add(caja);
                    }
                    else
                    {
                        ctx.Entry(c).CurrentValues.SetValues(caja);
                    }
                    ctx.SaveChanges();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
        public IList<ComboItem> ObtenerCajas(string schema, bool mostrarInactivas)
        {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                // When mostrarInactivas is true the filter passes every caja; otherwise only those
                // with activa true. The projection runs in the query, so only id, name and active
                // flag are read.
                return ctx.cajas.Where(_caja => mostrarInactivas ? true : _caja.activa == true).Select(_caja => new ComboItem { ID = _caja.ID_CAJA, Nombre = _caja.DS_CAJA, Activo = _caja.activa }).ToList();
            }
        }
        /// <summary>
        /// Allows annulment only when the caja's "EF" balance, debits minus credits rounded to two
        /// decimals, is zero and no usuarios_caja row references it. Example: debits 150.004 and
        /// credits 150.00 round to 0.00 and pass the balance check, while 150.01 against 150.00
        /// gives 0.01 and returns false.
        /// </summary>
        public bool PuedeAnularCaja(string schema, int idCaja)
        {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                decimal Saldo = 0;
                decimal SaldoIngresos = 0;
                decimal SaldoGastos = 0;

                //Saldo de efectivo
                try { SaldoIngresos = ctx.caja_movim_valores.Where(v => v.movimientos.tipo == (int)TipoMovimiento.TipoDebito && v.CD_VALOR == "EF" && v.ID_CAJA == idCaja).Sum(v => v.VL_IMPORTE); }
                catch { }
                // In LINQ to Entities, Sum over no matching rows yields a database null that
                // cannot become decimal and throws; the empty catch, like the one above, leaves
                // the total at 0 in that case.
                try { SaldoGastos = ctx.caja_movim_valores.Where(v => v.movimientos.tipo == (int)TipoMovimiento.TipoCredito && v.CD_VALOR == "EF" && v.ID_CAJA == idCaja).Sum(v => v.VL_IMPORTE); }
                catch { }

                Saldo = Math.Round(SaldoIngresos - SaldoGastos, 2);
                // Any nonzero rounded balance, positive or negative, returns false before users
                // are counted.
                if (Saldo != 0) return false;

                // Usuarios de la caja
                var CantUsuarios = ctx.usuarios_caja.Count(u => u.ID_CAJA == idCaja);
                if (CantUsuarios > 0) return false;
            }

            return true;
        }
        #endregion
        #region Categorias


        /// <summary>
        /// Includes categories of the given administracion plus those with id_administracion -1,
        /// and excludes ids of 0 or below, such as the -1 that GuardarCategoria treats as new.
        /// </summary>
        public IList<categoria> ListadoCategorias(string schema, int idAdministracion)
        {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                return ctx.categoria.Where(c => (c.id_administracion == idAdministracion || c.id_administracion == -1) && c.id > 0).ToList();
            }
        }

        public categoria CargarCategoria(string schema, int idCategoria)
        {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                return ctx.categoria.FirstOrDefault(c => c.id == idCategoria);
            }
        }

        /// <summary>
        /// Id -1 means insert; any other id is attached as modified and saved. Returns cat.id as it
        /// stands after SaveChanges, -3 on an NpgsqlException and -2 on an
        /// OptimisticConcurrencyException; other exceptions propagate to the caller.
        /// </summary>
        public int GuardarCategoria(string schema, categoria cat)
        {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                try
                {
                    if (cat.id == -1)
                    {
						ctx.categoria.Add(cat);
                    }
                    else
                    {
						Modelo.AttachAsModified(ctx.categoria, cat);
                    }

                    ctx.SaveChanges();

                    return cat.id;
                }
                catch (NpgsqlException)
                {
					return -3;
                }
                catch (OptimisticConcurrencyException)
                {
                    return -2;
                }
            }
        }

        /// <summary>
        /// Three results: false when the category does not exist or removal throws, null when an
        /// active relaciones row still uses it (nothing is removed), true after deletion.
        /// </summary>
        public bool? EliminarCategoria(string schema, int idCategoria)
        {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                var cat = ctx.categoria.FirstOrDefault(c => c.id == idCategoria);
                if (cat == null)
                    return false;

                var rel = ctx.relaciones.FirstOrDefault(r => r.id_categoria == idCategoria && r.activa);
                if (rel != null)
                    return null;

                try
                {
                    ctx.categoria.Remove(cat);
                    ctx.SaveChanges();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// Same filter as ListadoCategorias, projected to id and name.
        /// </summary>
        public IList<ComboItem> CategoriasCombos(string schema, int idAdministracion)
        {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                return ctx.categoria.Where(c => (c.id_administracion == idAdministracion || c.id_administracion == -1) && c.id > 0)
                      .Select(c => new ComboItem { ID = c.id, Nombre = c.nombre }).ToList();
            }
        }
        #endregion


        #region Cobranzas


        /// <summary>
        /// Rows come from the database function CbtesUnidadesParaCobranza; rows with a positive
        /// ID_CBTE_ORIGEN and a non-blank ID_PERIODO have their period moved one month forward in
        /// memory before being returned.
        /// </summary>
        public System.Collections.Generic.IList<TUnidadesCbtesParaCobranzas> ComprobantesParaCobranzas(string schema, int idConsorcio, string idUnidad, DateTime fecha, bool calcularIntereses)
        {
            using (var ctx = Modelo.ObtenerContexto(schema))
            {
                var cbtesDeUnidad = Modelo.EjecutarFuncion<TUnidadesCbtesParaCobranzas>(ctx, "CbtesUnidadesParaCobranza",
                         new Dictionary<string, object> {
                            {"idConsorcio", idConsorcio }
                            , {"idUnidad", idUnidad }
                            , {"fecha_vencimiento", fecha }
                            , {"calcular_intereses", calcularIntereses }
                }).ToList();

                cbtesDeUnidad.ForEach(cbte => {
                    // GetValueOrDefault(-1) makes a null origin fail the positive check, so those
                    // rows keep their period.
                    if (cbte.ID_CBTE_ORIGEN.GetValueOrDefault(-1) > 0 && !string.IsNullOrWhiteSpace(cbte.ID_PERIODO))
                    {
                        // ID_PERIODO is read as year, '-', month. Example: year a with month 12
                        // becomes month 13, wraps to 1 and the year becomes a+1, giving month
                        // "01"; month 5 becomes "06" in the same year. A period without '-' or
                        // with non-numeric parts throws here.
                        int m = Convert.ToInt32(cbte.ID_PERIODO.Split('-')[1]);
                        int a = Convert.ToInt32(cbte.ID_PERIODO.Split('-')[0]);
                        m++;
                        if (m > 12)
                        {
                            m = 1;
                            a++;
                        }
                        // Month is zero-padded to two digits; the year is written back as the
                        // parsed integer.
                        cbte.ID_PERIODO = string.Format("{0}-{1}", a, m.ToString("00"));
                    }

                });


                return cbtesDeUnidad;
            }
        }
        
        /// <summary>
        /// Runs the database function reporte_cobranzas with consorcio, periodo, usuario and
        /// mostrar_anulados and returns its rows.
        /// </summary>
        public List<TReporteCobranza> ReporteCobranza(string schema, int idConsorcio, string periodo, int usuario, bool mostrar_anulados)
        {
            using (ModeloDatosContext ctx = Modelo.ObtenerContexto(schema))
            {
                consorcios consorcio = ctx.consorcios.SingleOrDefault(c => c.CD_CONSORCIO == idConsorcio);

                List<TReporteCobranza> lista = Modelo.EjecutarFuncion<TReporteCobranza>(ctx, "reporte_cobranzas", 
                    new Dictionary<string, object> {
                            { "consorcio", idConsorcio},
                            { "periodo", periodo},
                            { "usuario", usuario},
                            { "mostrar_anulados", mostrar_anulados}}).ToList();

                // Rows are added to a new list in the order the function returned them, all before
                // the context is disposed.
                List<TReporteCobranza> lista2 = new List<TReporteCobranza>();
                foreach (TReporteCobranza tRc in lista)
                {
                    lista2.Add(tRc);
                }

                return lista2;
            }
        }


        #endregion
    }
}
