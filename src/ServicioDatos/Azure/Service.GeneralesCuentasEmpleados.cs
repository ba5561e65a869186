/*
 * Service methods for bank accounts, accounting accounts, expense distribution, employees, period
 * notes and print styles. Each public method opens a context for the given schema with
 * Modelo.ObtenerContexto, reads or writes through entity sets or runs a database function through
 * Modelo.EjecutarFuncion, and materializes results before the context is disposed at the end of
 * its using block. Period notes are written by GuardarLinkPeriodo and read back by
 * ObtenerPeriodosLinks, CargarLinkPeriodo and CargarLinksImpresion. The static logger is shared by
 * all instances, and diagnostics for the distribution query go to files under App_Data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Linq.Expressions;
using System.ServiceModel;
using Microsoft.Data.Extensions;
using ModeloDatos;
using ModeloDatos.Reportes;
using System.Data.Entity;
using System.Web.UI;
using Newtonsoft.Json;
using ModeloDatos.Tipos;
using ModeloDatos.Util;
using System.Diagnostics;
using ServicioDatos.Azure.Code;
using Microsoft.ApplicationInsights;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Objects;
using NLog;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using IDbCommand=System.Data.IDbCommand;
using IDataReader=System.Data.IDataReader;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using System.Web.SessionState;
using DataTable = System.Data.DataTable;
using Object = System.Object;
using System.ServiceModel.Activation;
using Npgsql;
using Report=ModeloDatos.Reportes.Report;


namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        #region BancosCuentas
        public IList<bancos> ObtenerBancos(string schema)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // ToList runs the query while the context is still open; a deferred query returned
                // from here would be enumerated after the using block disposes the context.
                return context.bancos.Select(banco => banco).ToList();
            }
        }

        public IList<valores> ObtenerTiposValor(string schema)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                var valores = context.valores.Select(val => val).ToList();
                // Descriptions of the "CH" and "BD" rows are replaced only in the returned
                // objects; nothing calls SaveChanges, so the stored descriptions are unchanged.
                foreach (var valor in valores)
                {
                    if (valor.CD_VALOR == "CH")
                        valor.DS_VALOR = "Cuenta bancaria - Cheque";
                    if (valor.CD_VALOR == "BD")
                        valor.DS_VALOR = "Cuenta bancaria - Transferencia";
                }
                // A synthetic "EC" entry is always appended last; it exists only in this list and
                // not in the valores table.
                valores _valor = new valores();
                _valor.CD_VALOR = "EC";
                _valor.DS_VALOR = "Valores";
                valores.Add(_valor);
                return valores;
            }
        }

        public IList<bancos_cuentas> ObtenerBancosCuentas(string schema)
        {
            // A null LG_ANULADO counts as not annulled, so rows with null or false are returned,
            // ordered by account name.
            using (var context = Modelo.ObtenerContexto(schema))
            {
                //filtro y devuelvo solo las cuentas no anuladas
                return (from bc in context.bancos_cuentas
                        where !(bc.LG_ANULADO ?? false)
                        select bc).OrderBy(bc=>bc.DS_BANCO_CUENTA_NOMBRE).ToList();

            }
        }
        #endregion

        public string GetSessionString(string key)
        {
            // Needs an HTTP request with session state; the "as" cast gives null when the key is
            // missing or holds a non-string value.
            return System.Web.HttpContext.Current.Session[key] as string;
        }

        #region Generales

        public IList<IDictionary<string, object>> EjecutarFuncionConResultadoTabla(string schema, string funcion, Dictionary<string, object> parametros)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // start defaults to 0 (skip nothing) and limit to -1; any limit of 0 or less means
                // no Take is applied.
                int start = 0;
                int limit= -1;
                if (parametros?.ContainsKey("start") == true)
                {
                    start = Convert.ToInt32(parametros["start"]);
                    // start and limit are removed from the caller's dictionary so that only the
                    // function's own parameters reach EjecutarFuncion; the caller sees the
                    // dictionary without them afterwards.
                    parametros.Remove("start");
                }
                if (parametros?.ContainsKey("limit") == true)
                {
                    limit = Convert.ToInt32(parametros["limit"]);
                    parametros.Remove("limit");
                }
                var reader = Modelo.EjecutarFuncion<IDictionary<string, object>>(context, funcion, parametros, true, true, new Materializer<IDictionary<string, object>>(r => FuncMaterializeIDictionary(r)), false);
                // The total is counted before Skip and Take, so it reflects every row the function
                // returned and not just the page.
                var count = reader == null ? 0 : reader.Count();
                reader = reader.Skip(start);
                if (limit > 0)
                    reader = reader.Take(limit);
                // With 30 rows, start=10 and limit=10, rows 11 to 20 are kept and a final
                // {"__total__": 30} entry is appended, giving 11 entries. When neither start nor
                // limit is positive, no total entry is added.
                if (start > 0 || limit > 0) {
                    var _result = reader.ToList();
                    _result.Add(new Dictionary<string, object>() { { "__total__", count} });
                    reader = _result;
                }
                return reader.ToList();
            }
        }

        #endregion
 
        public static DateTime ObtenerDateTimeUltimoDiaDelMes(DateTime dateTime)
        {
            // Builds the last calendar day of the same month, with the time set to midnight; for
            // February in a leap year, DaysInMonth gives 29.
            return new DateTime(dateTime.Year, dateTime.Month, DateTime.DaysInMonth(dateTime.Year, dateTime.Month));

        }
        #region Logging

        private static Logger Logger
        {
            // The NLog logger named "General" is created on first access and kept in the static
            // field for later calls.
            get { return _logger ?? (_logger = LogManager.GetLogger("General")); }
        }

        private static void LogException(Exception e)
        {
            Logger.Error(e, e.Message);
            // The outer stack trace is logged only when an inner exception exists; otherwise only
            // the outer exception and its message are written.
            if (e.InnerException != null)
            {
                Logger.Error(e.InnerException, e.InnerException.Message);
                Logger.Error(e.StackTrace);
            }
        }
        private static void Log(string mensaje, object o)
        {
            // Written at Debug level, with o passed as the message argument.
            Logger.Log(LogLevel.Debug, mensaje, o);
        }
        #endregion

        #region Cuentas

        public IList<cuentas> CuentasCombos(string schema, int idConsorcio, string tipoCuenta, bool mostrarTodas)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // The ComboCuentas database function is called with the consortium id and the
                // account type code.
                List<cuentas> resultados = Modelo.EjecutarFuncion<cuentas>(context, "ComboCuentas", new Dictionary<string, object> { { "idConsorcio", idConsorcio }, { "cdTipoCuenta", tipoCuenta } }).ToList();
                //agrego placeholder de todas
                if (mostrarTodas)
                    resultados.Insert(0, new cuentas() { CD_LIQUIDA_SUBRUBRO = -1, DS_LIQUIDA_SUBRUBRO = "[Todas]" });
                // When mostrarTodas is set, the list starts with an in-memory "[Todas]" entry
                // whose id is -1; that entry is not stored.
                return resultados;
            }
        }
        //2. Cargo todas las cuentas de consorcio tipo (Ingresos , gastos , retenciones , etc)
        public IList<cuentas_tipo> CargarCuentasTipo(string schema, bool mostrarTodas)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Returns every account type row, optionally preceded by an in-memory "[Todas]"
                // entry with id -1.
                List<cuentas_tipo> resultados = (from _tipo in context.cuentas_tipo select _tipo).ToList();
                if (mostrarTodas)
                    resultados.Insert(0, new cuentas_tipo()
                    {
                        id = -1,
                        nombre = "[Todas]"
                    });
                return resultados;
            }
        }

        public bool EliminarCuentaConsorcio(string schema, int idCuenta, int idConsorcio)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                try
                {
                    // Matches on both the account id and the consortium, so a row with the same
                    // account id under another consortium (including -1) is not touched.
                    var cuenta = context.cuentas.FirstOrDefault(c => c.CD_LIQUIDA_SUBRUBRO == idCuenta && c.idConsorcio == idConsorcio);
                    if (cuenta != null)
                        context.cuentas.Remove(cuenta);
                    // Returns true only if at least one row was deleted; when no row matches,
                    // SaveChanges affects 0 rows and false is returned. Any exception is swallowed
                    // and also gives false.
                    return context.SaveChanges() > 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        public IList<TCuentasConRubro> CuentasConRubro(string schema, int idConsorcio, bool mostrarAnuladas, bool mostrarSoloEditadas)
        {
            // Sets the invariant culture on the current thread before the query; it is not
            // restored afterwards, so later work on this thread keeps it.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            using (var context = Modelo.ObtenerContexto(schema))
            {
                return Modelo.EjecutarFuncion<TCuentasConRubro>(context, "cuentas_con_rubro",
                            new Dictionary<string, object>
                    {
                        {"consorcio", idConsorcio},
                        {"anuladas", mostrarAnuladas},
                        {"editadas", mostrarSoloEditadas}
                    }).ToList();
            }
         }

        //1. Busco una cuenta específica para un consorcio
        public cuentas ObtenerCuentaConsorcio(string schema, int idConsorcio, int idCuenta)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Loads every row with this account id across all consortiums. A
                // consortium-specific row wins; otherwise the row with idConsorcio -1 is used as
                // the shared default. For example, with rows for consortium 5 and for -1, a
                // request for consortium 7 gets the -1 row. If neither exists, null is returned.
                var todas = context.cuentas.Where(c => c.CD_LIQUIDA_SUBRUBRO == idCuenta).ToList();
                if (todas.Any(c => c.idConsorcio == idConsorcio))
                {
                    return todas.FirstOrDefault(c => c.idConsorcio == idConsorcio);
                }
                else return todas.FirstOrDefault(c => c.idConsorcio == -1);
                
            }
        }

        public int GuardarCuenta(string schema, cuentas cuenta)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                //si ya existe una cuenta con ese nombre, devuelvo código de error
                if (context.cuentas.Any(c => c.DS_LIQUIDA_SUBRUBRO == cuenta.DS_LIQUIDA_SUBRUBRO && c.CD_LIQUIDA_SUBRUBRO != cuenta.CD_LIQUIDA_SUBRUBRO))
                    return 1;
                // LG_LIQ_TOTAL_PROVEEDOR takes precedence: when it is set, LG_LIQ_TOTAL_SUBRUBRO
                // is forced to false before saving.
                if (cuenta.LG_LIQ_TOTAL_PROVEEDOR)
                    cuenta.LG_LIQ_TOTAL_SUBRUBRO = false;
                //5. Si es una cuenta nueva la agrego, sino actualizo la existente
                if (cuenta.CD_LIQUIDA_SUBRUBRO == -1)
                {
                    //definimos si id + 1 o 1 según si hay ya algo guardado
                    int nuevoIdCuenta = (context.cuentas.Where(c => c.CD_LIQUIDA_SUBRUBRO != 10002).Max(c => (int?)c.CD_LIQUIDA_SUBRUBRO) ?? 0) + 1;
                    // If the computed id is 0 or less, 1 is used instead.
                    cuenta.CD_LIQUIDA_SUBRUBRO = nuevoIdCuenta > 0 ? nuevoIdCuenta : 1;
                    context.cuentas.Add(cuenta);
                    context.SaveChanges();
                    return 0;
                }
                else
                {
                    // Updates are keyed on both the account id and the consortium. If no row
                    // exists for this consortium, a new row is added with the same account id, and
                    // ObtenerCuentaConsorcio will then prefer it over the -1 default.
                    var c = context.cuentas.FirstOrDefault(cc=>cc.CD_LIQUIDA_SUBRUBRO == cuenta.CD_LIQUIDA_SUBRUBRO && cc.idConsorcio==cuenta.idConsorcio);
                    if (c == null)
                    {
                        context.cuentas.Add(cuenta);
                    }
                    else
                    {
                        // SetValues copies the incoming scalar values onto the tracked entity, so
                        // the following SaveChanges issues an update.
                        context.Entry(c).CurrentValues.SetValues(cuenta);
                    }

                    context.SaveChanges();
                    return 0;
                }
            }
        }
        #endregion

        #region Distribución de expensas

        private static void DiagWrite(string message)
        {
            try
            {
                // Creates App_Data under the application base directory if it is missing, then
                // appends the same timestamped line (round-trip "O" format) to two files.
                var dir = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "App_Data");
                System.IO.Directory.CreateDirectory(dir);
                var line = DateTime.Now.ToString("O") + " " + message + Environment.NewLine;
                File.AppendAllText(System.IO.Path.Combine(dir, "distribucion_diag.log"), line, System.Text.Encoding.UTF8);
                File.AppendAllText(System.IO.Path.Combine(dir, "logs.txt"), line, System.Text.Encoding.UTF8);
            }
            catch { }
        }
        public async Task<TDistribucionExpensas> ObtenerDistribucion(string schema, int idConsorcio, string idPeriodo)
        {
            // The invariant culture is assigned inside a task started with Task.Factory.StartNew,
            // and that task is awaited before the query runs.
            await Task.Factory.StartNew(() => Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture);

            try
            {
                
                DiagWrite("START ObtenerDistribucion schema=" + schema + " consorcio=" + idConsorcio + " periodo=" + idPeriodo);
                using (var context = Modelo.ObtenerContexto(schema))
                {
                    // Calls the distribucion_expensas function and uses only its first row.
                    var result = Modelo.EjecutarFuncion<TDistribucionExpensas>(context, "distribucion_expensas", new Dictionary<string, object> { { "consorcio", idConsorcio }, { "periodo", idPeriodo } }).ToList();
                    if (result.Count < 1)
                    {
                        DiagWrite("EMPTY result Count=" + result.Count);
                        // An empty result gives a new default object instead of null.
                        return new TDistribucionExpensas();
                    }
                    DiagWrite("DONE rows=" + result.Count + " first.expensa=" + result.First().expensa);
                    return result.First();
                }
            }
            catch (Exception ex)
            {
                // The error is written to the diagnostic files, then "throw;" rethrows the
                // original exception with its stack trace intact.
                try { DiagWrite("ERROR: " + ex.ToString()); } catch { }
                throw;
            }
        }
        public async Task<TDistribucionExpensas> CargarDistribucion(string schema, int idConsorcio, string idPeriodo)
        {
            // The call passes the period before the consortium id, which is the reverse of this
            // method's own parameter order.
            return await DistribucionExpensas(schema, idPeriodo, idConsorcio);
        }
        #endregion



        #region Empleados

        public empleados CargarEmpleado(string schema, int idEmpleado)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Employees are scoped by the administration whose nombreDb equals the schema
                // name. Without such a row, FirstOrDefault returns null and reading .id throws.
                int idAdmin = context.administraciones.FirstOrDefault(a => a.nombreDb == schema).id;
                return context.empleados.FirstOrDefault(e => e.id_proveedor == idEmpleado && e.id_administracion == idAdmin);
            }
        }

        public bool GuardarEmpleado(string schema, empleados empleado)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Upsert keyed on id_proveedor plus id_administracion taken from the incoming
                // object. Only SaveChanges failures return false; an exception from the lookup
                // itself propagates.
                var e = context.empleados.FirstOrDefault(emp => emp.id_proveedor == empleado.id_proveedor && emp.id_administracion == empleado.id_administracion);
                if (e != null)
                {
                    context.Entry(e).CurrentValues.SetValues(empleado);
                }
                else
                {
                    context.empleados.Add(empleado);
                }
                try
                {
                    context.SaveChanges();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        #endregion

        #region Links y notas

        public IList<ComboItemStr> ObtenerPeriodosLinks(string schema, int idConsorcio)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Every period of the consortium becomes a combo item, and links are matched to
                // periods by their period string.
                var periodos = context.periodos.Where(p => p.idConsorcio == idConsorcio).ToList();
                var links = context.enlaces_periodo.Where(n => n.consorcio == idConsorcio).ToList();
                var listaCombo = new List<ComboItemStr>(); 
                foreach (periodos peri in periodos)
                {
                    var linkEncontrado = links.FirstOrDefault(n => n.periodo == peri.periodo);
                    var item = new ComboItemStr
                    {
                        ID = peri.periodo,
                        Nombre = peri.periodo,
                        Activo = false
                    };
                    if(linkEncontrado!=null)
                        if (!((string.IsNullOrWhiteSpace(linkEncontrado.ExtraData?.Titulo)) && (string.IsNullOrWhiteSpace(linkEncontrado.ExtraData?.Texto))))
                        {
                            item.Activo = true;
                            if (!string.IsNullOrWhiteSpace(linkEncontrado.ExtraData?.Titulo))
                            {
                                item.Nombre += " - " + linkEncontrado.ExtraData.Titulo;
                            }
                            else
                            {
                                // Newlines become spaces so that the preview stays on one line.
                                var notaRecortada = linkEncontrado.ExtraData.Texto.Replace("\n", " ").Trim();
                                if (notaRecortada.Length > 50)
                                {
                                    var separadores = new char[] { ' ', '.', ',', ';', ':' };
                                    // LastIndexOfAny with start index 50 searches backward from
                                    // index 50 for a separator. If one is found above index 0, the
                                    // text is cut just before it; otherwise the text is cut hard
                                    // at 50 characters.
                                    var corte = notaRecortada.LastIndexOfAny(separadores, 50);
                                    notaRecortada = notaRecortada.Substring(0, corte > 0 ? corte : 50);
                                    // The cut can leave a trailing separator, such as the comma
                                    // before a space. The loop strips such characters one by one
                                    // until the text ends in a non-separator, and then "..." is
                                    // added.
                                    while (notaRecortada.Length > 0 && separadores.Contains(notaRecortada.Last()))
                                        notaRecortada = notaRecortada.Substring(0, notaRecortada.LastIndexOfAny(separadores));
                                    notaRecortada += "...";
                                }
                                item.Nombre += " - " + notaRecortada;
                            }
                        }
                    listaCombo.Add(item);
                }
                // Items are sorted by the period string in descending order.
                return listaCombo.OrderByDescending(c => c.ID).ToList();
            }
        }

        public bool GuardarLinkPeriodo(string schema, int idConsorcio, string periodo, NotaTemporal nota)
        {
            try
            {
                using (var context = Modelo.ObtenerContexto(schema))
                {
                    var link = context.enlaces_periodo.FirstOrDefault(n => n.consorcio == idConsorcio && n.periodo == periodo);
                    if (link == null)
                    {
                        link = new enlaces_periodo { consorcio = idConsorcio, periodo = periodo };
                        context.enlaces_periodo.Add(link);
                    }
                    link.ExtraData = nota;
                    // A note with empty title and text deletes the link. For a link that did not
                    // exist yet, the Add is undone by this Remove, so nothing is stored. A
                    // whitespace-only note is still saved, and ObtenerPeriodosLinks treats it as
                    // inactive.
                    if (string.IsNullOrEmpty(nota.Titulo) && string.IsNullOrEmpty(nota.Texto))
                    {
                        context.enlaces_periodo.Remove(link);
                    }
                    context.SaveChanges();
                    return true;
                }
            }
            catch (Exception)
            {
                // Any failure, including a null nota, returns false.
                return false;
            }
        }

        public NotaTemporal CargarLinkPeriodo(string schema, int idConsorcio, string periodo)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Never returns null: a missing row or a null ExtraData yields an empty
                // NotaTemporal.
                return context.enlaces_periodo.FirstOrDefault(n => n.consorcio == idConsorcio && n.periodo == periodo)?.ExtraData ?? new NotaTemporal();
            }
        }

        public IList<NotaTemporal> CargarLinksImpresion(string schema, int idConsorcio, string periodo)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Sorts the consortium's links by period string in descending order, then keeps
                // the first one that is equal to or earlier than the requested period. That link
                // is returned only if it is for the requested period itself or its note is marked
                // Activa, so the result has zero or one element. For example, an active note from
                // two months earlier carries forward, but an inactive one does not.
                return context.enlaces_periodo.Where(n => n.consorcio == idConsorcio)
                    .OrderByDescending(n => n.periodo).ToList().Where(n => n.periodo == periodo || PeriodoEsMenor(n.periodo, periodo)).Take(1).ToList()
                    .Where(n => n.periodo == periodo || n.ExtraData.Activa).Select(n => n.ExtraData).ToList();
            }
        }

        private bool PeriodoEsMenor(string periodoA, string periodoB)
        {
            // Expects "year-month" strings with the year first. A part that is not a number throws
            // FormatException, and a string without '-' throws when index 1 is read.
            var mesA = Convert.ToInt32(periodoA.Split('-')[1]);
            var mesB = Convert.ToInt32(periodoB.Split('-')[1]);
            var anioA = Convert.ToInt32(periodoA.Split('-')[0]);
            var anioB = Convert.ToInt32(periodoB.Split('-')[0]);
            // The year is compared first, so December of one year counts as earlier than January
            // of the next.
            return (anioA < anioB || (anioA == anioB && mesA < mesB));
        }

        #endregion

        #region Reportes
        public ConfiguracionDeImpresion CargarEstilosImpresion(string schema, int idAdministracion)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Only the first style row for the administration is used; without one, the
                // default ConfiguracionDeImpresion is returned unchanged.
                var estilo = context.estilos_impresion.Where(estilo => estilo.id_administracion == idAdministracion).FirstOrDefault();
                var config = new ConfiguracionDeImpresion();
                if (estilo != null)
                {
                    config.Apaisado = estilo.apaisado;
                    config.MargenDerecho = estilo.margen_derecho;
                    config.MargenInferior = estilo.margen_inferior;
                    config.MargenIzquierdo = estilo.margen_izquierdo;
                    config.MargenSuperior = estilo.margen_superior;
                    config.TamanoLetra = estilo.tamano_letra;
                    config.TamanoPagina = estilo.tamano_pagina;
                    config.UsarMembrete = estilo.usar_membrete;
                }
                return config;
            }
        }
        public EstilosGrilla CargarEstilosGrilla(string schema, int idAdministracion)
        {
            using (var context = Modelo.ObtenerContexto(schema))
            {
                // Same pattern as CargarEstilosImpresion: defaults when no row exists, otherwise
                // field-by-field copying, with every hex color column converted by
                // ColorConverter.HexStringToColor.
                var estilo = context.estilos_grillas.Where(estilo => estilo.id_administracion == idAdministracion).FirstOrDefault();
                var config = new EstilosGrilla();
                if (estilo != null)
                {
                    config.AjustarEnPagina = estilo.ajustar_en_pagina;
                    config.AlternarColores = estilo.alternar_colores;
                    config.AltoPagina = estilo.alto_pagina;
                    config.AnchoBorde = estilo.ancho_borde;
                    config.AnchoPagina = estilo.ancho_pagina;
                    // The mostrar_borde column maps to the Borde property.
                    config.Borde = estilo.mostrar_borde;
                    config.ColorBorde = ColorConverter.HexStringToColor(estilo.color_borde);
                    config.ColorFondo = ColorConverter.HexStringToColor(estilo.color_fondo);
                    config.ColorFondoAlternativo = ColorConverter.HexStringToColor(estilo.color_fondo_alternativo);
                    config.ColorFondoEncabezado = ColorConverter.HexStringToColor(estilo.color_fondo_encabezado);
                    config.ColorFuente = ColorConverter.HexStringToColor(estilo.color_fuente);
                    config.ColorFuenteAlternativo = ColorConverter.HexStringToColor(estilo.color_fuente_alternativo);
                    config.ColorFuenteEncabezado = ColorConverter.HexStringToColor(estilo.color_fuente_encabezado);
                    config.EncabezadoItalica = estilo.encabezado_italica;
                    config.EncabezadoNegrita = estilo.encabezado_negrita;
                    config.Fuente = estilo.fuente;
                    config.FuenteEncabezado = estilo.fuente_encabezado;
                    config.Italica = estilo.italica;
                    config.Negrita = estilo.negrita;
                    config.TamanioFuente = estilo.tamanio_fuente;
                    config.TamanioFuenteEncabezado = estilo.tamanio_fuente_encabezado;
                }
                return config;
            }
        }
        #endregion
    }
}
