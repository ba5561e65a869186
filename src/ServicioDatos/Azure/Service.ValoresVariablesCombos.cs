/*
 * Answers the service's lookup requests against one database schema per call: values attached to
 * receipts, value types, payroll variables and concepts, cash boxes and bank accounts for combo
 * boxes, banks, unit totals, localities, phone types and desk listings of due items. Every method
 * opens its own context for the given schema through Modelo.ObtenerContexto and turns the result
 * into a list, entity or scalar before the using block disposes that context. The methods share no
 * state except the static row-to-dictionary converter at the end. Raw SQL and database functions
 * run through Modelo.EjecutarSqlEscalar, EjecutarFuncionEscalar and EjecutarFuncion with named
 * parameters. Some methods set the calling thread's culture to es-AR, and that setting stays on
 * the thread after they return.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using ModeloDatos;
using ModeloDatos.Tipos;
using System.Linq;
using System.ServiceModel;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SqlClient;
using System.ServiceModel.Activation;
using Npgsql;
using Microsoft.Data.Extensions;
using ServicioDatos.Azure.Code;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        #region tipo de movimiento, id recibo, valores

        /// <summary>
        /// Builds one ValorConBanco per value row of every movement with tipoDoc 0 that belongs to
        /// exactly one of the requested receipts. An empty idRecibos gives an empty list. A null
        /// idRecibos makes ToList throw ArgumentNullException before any query runs.
        /// </summary>
        public IList<ValorConBanco> ValoresEnRecibosMultiples(string schema, int[] idRecibos)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var listaRecibos = idRecibos.ToList();
                var valores = new List<ValorConBanco>();

                // Only detail rows whose receipt is in the requested list are loaded, so a
                // movement's detail rows for receipts outside the list are never seen by the
                // single-receipt test below.
                var movs = (from m in contexto.movimientos_detalle
                    where listaRecibos.Contains(m.idRecibo) && m.movimientos.tipoDoc == 0
                    select m).ToList();
                var ids = movs.Select(d => d.idMovimiento).Distinct().ToList();

                // All values for the chosen movements are fetched in one query and filtered per
                // movement in memory. Every bank and account is also loaded once, so the name
                // lookups below cost no round trips.
                var valoresContexto = contexto.caja_movim_valores.Where(v => ids.Contains(v.ID_MOVIM)).ToList();

                var bancos = contexto.bancos.ToList();
                var cuentas = contexto.bancos_cuentas.ToList();

                foreach (var idMovimiento in ids)
                {
                    var detallesMovimiento = movs.Where(d => d.idMovimiento == idMovimiento);
                    var recibosMovimiento = detallesMovimiento.Select(d => d.idRecibo).Distinct();
                    // A movement whose loaded detail rows point to two or more requested receipts
                    // is skipped, so each emitted value carries one IdRecibo. Example: movement 7
                    // with rows for receipts 10 and 11 is skipped when both are requested, and is
                    // kept with IdRecibo 10 when only 10 is requested.
                    if (recibosMovimiento.Count() == 1)
                    {
                        //valores
                        foreach (var valor in valoresContexto.Where(v => v.ID_MOVIM == idMovimiento).ToList())
                        {
                            // Banco and CBU both start with the bank name and add "; " plus the
                            // account's name or CBU only when CD_BANCO_CUENTA is above 0. A bank
                            // that is not found yields null, which string concatenation treats as
                            // empty. Titular takes the account holder when there is an account and
                            // the value's own DS_TITULAR otherwise, and it queries the context
                            // rather than the in-memory list.
                            var vcb = new ValorConBanco
                            {
                                Alta = valor.DT_EMISION,
                                Banco = bancos.FirstOrDefault(b => b.CD_BANCO == valor.CD_BANCO)?.DS_BANCO_NOMBRE +
                                        (valor.CD_BANCO_CUENTA > 0
                                            ? "; " + cuentas.FirstOrDefault(c => c.CD_BANCO_CUENTA == valor.CD_BANCO_CUENTA)?.DS_BANCO_CUENTA_NOMBRE
                                            : ""),
                                CBU = bancos.FirstOrDefault(b => b.CD_BANCO == valor.CD_BANCO)?.DS_BANCO_NOMBRE +
                                      (valor.CD_BANCO_CUENTA > 0
                                          ? "; " + cuentas.FirstOrDefault(c => c.CD_BANCO_CUENTA == valor.CD_BANCO_CUENTA)
                                                ?.NO_BANCO_CUENTA_CBU
                                          : ""),
                                Emision = valor.DT_EMISION,
                                Estado = "ND",
                                Id = valor.ID_VALOR,
                                Tipo = valor.CD_VALOR,
                                Importe = valor.VL_IMPORTE,
                                Numero = valor.NO_VALOR,
                                Titular = valor.CD_BANCO_CUENTA > 0
                                    ? contexto.bancos_cuentas.FirstOrDefault(c =>
                                       c.CD_BANCO_CUENTA == valor.CD_BANCO_CUENTA)
                                      .DS_BANCO_CUENTA_TITULAR
                                    : valor.DS_TITULAR,
                                Usuario = "ND",
                                Vencimiento = valor.DT_VENCE,
                                IdCheque = valor.id_cheque,
                                IdRecibo = detallesMovimiento.First().idRecibo,
                                IdMovimiento = idMovimiento
                            };

                            valores.Add(vcb);
                        }
                    }
                }

                // Second pass replaces the stored two-letter codes with display labels. Any code
                // not listed keeps its raw code in Tipo.
                foreach (var valor in valores)
                {
                    switch (valor.Tipo)
                    {
                        case "EF":
                            valor.Tipo = "Efectivo";
                            break;
                        case "CH":
                            valor.Tipo = "Cheque";
                            break;
                        case "BD":
                            valor.Tipo = "Dep./Transf.";
                            break;
                        case "CP":
                            valor.Tipo = "Cheque propio";
                            break;
                        case "MB":
                            valor.Tipo = "Mov. banc.";
                            break;
                    }
                }

                return valores;
            }
        }
        #endregion

        #region valores

        /// <summary>
        /// Projects each value type's code and description into a combo item. The query runs in the
        /// database when ToList is called.
        /// </summary>
        public IList<ComboItemStr> TiposValores(string schema)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var valores = from valor in contexto.valores
                              select new ComboItemStr { ID = valor.CD_VALOR, Nombre = valor.DS_VALOR };

                return valores.ToList();
            }
        }

        /// <summary>
        /// Looks a value up by its string key ID_VALOR and returns null when no row matches. The
        /// entity is returned after its context has been disposed.
        /// </summary>
        public caja_valores CargarValor(string schema, string idValor)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                return contexto.caja_valores.FirstOrDefault(v => v.ID_VALOR == idValor);
            }
        }

        /// <summary>
        /// Matches on the integer id column, not on ID_VALOR, and returns null when no row matches.
        /// </summary>
        public caja_valores CargarValorPorId(string schema, int idCheque)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                return contexto.caja_valores.FirstOrDefault(v => v.id == idCheque);
            }
        }

        #endregion

        #region variables
        /// <summary>
        /// Returns every row of the variables table for the schema, unfiltered.
        /// </summary>
        public IList<variables> Cargarvariables(string schema)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                return contexto.variables.ToList();
            }
        }


        /// <summary>
        /// Merges two sources into one list: salary concepts come first, then variables. EsConcepto
        /// tells them apart, because both keep the id from their own table and the same ID can
        /// appear twice.
        /// </summary>
        public IList<ConceptoVariable> ObtenerConceptosVariables(string schema, int idAdministracion)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {

                var consultaVariables = (from variable in contexto.variables
                                 select new ConceptoVariable
                                 {
                                     EsConcepto = false,
                                     ID = variable.id,
                                     Nombre = variable.nombre,
                                     Descripcion = variable.descripcion
                                 }

                              );
                // A concept is included when it belongs to the given administration or when its
                // id_administracion is -1, so -1 rows appear for every administration. Concepts
                // have no separate description, so Nombre is copied into Descripcion.
                var conceptos = (from concepto in contexto.conceptos_salariales.Where(concepto => concepto.id_administracion == idAdministracion || concepto.id_administracion==-1)
                                select new ConceptoVariable
                                {
                                    EsConcepto = true,
                                    ID = concepto.id,
                                    Nombre = concepto.nombre,
                                    Descripcion = concepto.nombre
                                }
                              ).ToList<ConceptoVariable>();
                var listaVariables = consultaVariables.ToList<ConceptoVariable>();

                return conceptos.Concat(listaVariables).ToList();
            }
        }

        public double CalcularValorVariable(string schema, int idRelacion, int idLiquidacion, int idConcepto, string def)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Only the definition of a stored variable is run.
                if (!contexto.variables.Any(v => v.definicion == def))
                    throw new FaultException("La definición no es la de una variable.");
                var valor = Modelo.EjecutarSqlEscalar<object>(contexto, def, new Dictionary<string, object>
                {
                    {"@idRelacion", idRelacion},
                    {"@idLiquidacion", idLiquidacion},
                    {"@idConcepto", idConcepto},
                }, true, true);
                return Convert.ToDouble(valor);
            }
        }
        public double CalcularValorVariableEscalar(string schema, int idRelacion, int idLiquidacion, int idConcepto, string def)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Runs def through EjecutarFuncionEscalar with the result typed as decimal, then
                // widens it to double. No lookup against the variables table is made here.
                var valor = Modelo.EjecutarFuncionEscalar<decimal>(contexto, def, new Dictionary<string, object>
                {
                    {"@idRelacion", idRelacion},
                    {"@idLiquidacion", idLiquidacion},
                    {"@idConcepto", idConcepto},
                }, true, true);
                return Convert.ToDouble(valor);
            }
        }
        public DateTime CalcularValorVariableDateTime(string schema, int idRelacion, int idLiquidacion, int idConcepto, string def)
        {
            // Sets a day-first short date pattern on the thread culture, so the scalar's ToString
            // below and the Convert.ToDateTime parse use the same day/month order and cannot swap
            // day and month.
            var ci = new CultureInfo("es-AR", false);
            ci.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            Thread.CurrentThread.CurrentCulture = (ci);
            var dt=DateTime.Now;
            // With both ids at 0 or below the database is never touched and the current local time
            // is returned. Otherwise dt is always overwritten by the parsed result.
            if (idRelacion>0 ||idLiquidacion>0)
            {
                using (var contexto = Modelo.ObtenerContexto(schema))
                {
                    if (!contexto.variables.Any(v => v.definicion == def))
                        throw new FaultException("La definición no es la de una variable.");
                    // Same stored-definition check and parameters as CalcularValorVariable, but
                    // the scalar is turned into text and parsed as a date. A null result makes
                    // ToString throw.
                    var valor = Modelo.EjecutarSqlEscalar<object>(contexto, def, new Dictionary<string, object>
                    {
                        {"@idRelacion", idRelacion},
                        {"@idLiquidacion", idLiquidacion},
                        {"@idConcepto", idConcepto},
                    }, true, true).ToString();
                    dt = Convert.ToDateTime(valor, ci.DateTimeFormat);
                }
            }
            else
            {
                return DateTime.Now;
            }
            return dt;
        }

        #endregion

        #region cajas y bancos

        public IList<ComboItemValoresCuentas> ValoresCombo(string schema, bool mostrarTodos, bool mostrarValores)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var cajas = from caja in contexto.cajas
                            where caja.activa
                            select new ComboItemValoresCuentas { Id = "CJ", IdCuenta = caja.ID_CAJA, Nombre = ("Caja: " + caja.DS_CAJA) };

                var cuentas = from cuenta in contexto.bancos_cuentas
                              where cuenta.LG_ANULADO != true
                              select new ComboItemValoresCuentas { Id = "CT", IdCuenta = cuenta.CD_BANCO_CUENTA, Nombre = cuenta.DS_BANCO_CUENTA_NOMBRE };

                // Union also drops rows whose Id, IdCuenta and Nombre are all equal. Sorting by Id
                // before Nombre groups cash boxes ahead of accounts, each group in name order.
                var values = cuentas.Union(cajas).OrderBy(v => v.Id).ThenBy(v => v.Nombre).ToList();

                // Finds the first item whose Id sorts after "CJ", which is the first account.
                // Example: [Caja: A, Caja: B, Banco X] gives index 2, so "Valores" lands between
                // the cash boxes and the accounts. With no accounts the match is null and
                // "Valores" is appended at the end.
                var primeraTrasCajas = values.Select((value, index) => new { value, index }).FirstOrDefault(x => String.Compare(x.value.Id, "CJ") > 0);
                if (primeraTrasCajas == null)
                {
                    values.Add(new ComboItemValoresCuentas { IdCuenta = -1, Id = "CH", Nombre = "Valores" });
                }
                else
                {
                    values.Insert(primeraTrasCajas.index, new ComboItemValoresCuentas { IdCuenta = -1, Id = "CH", Nombre = "Valores" });
                }

                if (mostrarTodos)
                {
                    values.Insert(0, new ComboItemValoresCuentas
                    {
                        IdCuenta = -1,
                        Id = "",
                        Nombre = "[Todos]"
                    });
                }

                return values;
            }
        }

        /// <summary>
        /// Lists only the non-annulled accounts tied to the given consortium, sorted by name in the
        /// database. It adds no cash boxes or extra entries.
        /// </summary>
        public IList<ComboItemValoresCuentas> ValoresComboPropietario(string schema, int idConsorcio)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var cuentas = from cuenta in contexto.bancos_cuentas
                              where (int)cuenta.CD_CONSORCIO_ASOCIADO==idConsorcio && cuenta.LG_ANULADO != true
                              orderby cuenta.DS_BANCO_CUENTA_NOMBRE
                              select new ComboItemValoresCuentas { Id = "CT", IdCuenta = cuenta.CD_BANCO_CUENTA, Nombre = cuenta.DS_BANCO_CUENTA_NOMBRE };

                return cuentas.ToList();
            }
        }

        public IList<ComboItemStr> BancosCombos(string schema, bool mostrarTodos)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var consulta = from banco in contexto.bancos
                               select new ComboItemStr { ID = banco.CD_BANCO, Nombre = banco.DS_BANCO_NOMBRE };

                var consultaValores = consulta.ToList();

                var valores = consultaValores.OrderBy(u => u.Nombre.ToLowerInvariant()).ToList();

                if (mostrarTodos)
                {
                    valores.Insert(0, new ComboItemStr
                    {
                        ID = "___",
                        Nombre = "[Todos]"
                    });
                }

                return valores;
            }
        }

        #endregion

        #region totales unidades

        public IList<TotalesUnidadesBanco> TotalesUnidadesParaBanco(string schema)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Rows from select_totales_unidades() are materialized by SqlQuery. The
                // totalSumado > 0 filter is then applied in memory, so units with a zero or
                // negative total are dropped.
                return contexto.Database
                                        .SqlQuery<TotalesUnidadesBanco>("SELECT * FROM select_totales_unidades()", null, true)
                                        .Where(t => t.totalSumado > 0)
                                        .ToList();
            }
        }

        public IList<IDictionary<string, object>> TotalesUnidadesPmE(string schema, int[] ids)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Passes the whole ids array as the single parameter ids_edis. Each returned row
                // becomes a column-name-to-value dictionary through FuncMaterializeIDictionary, so
                // callers get whatever columns the function returns.
                return Modelo.EjecutarFuncion(contexto, "select_totales_unidades_ref", new Dictionary<string, object>
                {
                    { "ids_edis", ids }
                }, true, true, new Materializer<IDictionary<string, object>>(r => FuncMaterializeIDictionary(r)), false).ToList();
            }
        }

        #endregion

        #region localidades

        /// <summary>
        /// Maps every locality to an integer-keyed combo item, without filtering or ordering.
        /// </summary>
        public IList<ComboItem> LocalidadesCombos(string schema)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var consulta = from loc in contexto.localidades
                               select new ComboItem { ID = loc.CD_LOCALIDAD, Nombre = loc.DS_LOCALIDAD };

                return consulta.ToList();
            }
        }

        #endregion

        #region tipo de telefono

        /// <summary>
        /// Maps every phone type to a combo item, without filtering or ordering.
        /// </summary>
        public IList<ComboItem> TipoTelefonos(string schema)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var consulta = from tipo in contexto.tipotelefonos
                               select new ComboItem { ID = tipo.id, Nombre = tipo.nombre };

                return consulta.ToList();
            }
        }

        #endregion

        #region largo id unidad

        /// <summary>
        /// Returns the ID_UNIDAD length of the first unit the query yields for the consortium, with
        /// no ordering. A consortium with no units gives 0.
        /// </summary>
        public int LargoIdUnidad(string schema, int idConsorcio)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                return (from uni in contexto.unidades
                             where uni.CD_CONSORCIO == idConsorcio
                             select uni.ID_UNIDAD.Length).FirstOrDefault();
            }
        }

        #endregion

        #region escritorio

        public IList<Vencimiento> ListadoVencimientos(string schema, int idUsuario, int idAdministracion)
        {
            // The es-AR culture is set on the thread before the call and stays on that thread
            // after the method returns.
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("es-AR");

            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Runs the incidentes_escritorio function for the user and administration and maps
                // its rows onto Vencimiento.
                return Modelo.EjecutarFuncion<Vencimiento>(contexto, "incidentes_escritorio",
                                                  new System.Collections.Generic.Dictionary<string, object>
                                                        {
                                                            {"id_usuario", idUsuario},
                                                            {"administracion", idAdministracion}
                                                        }).ToList();
            }
        }

        public IList<TVencimientoCheque> ObtenerChequesParaEscritorio(string schema)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("es-AR");

            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Calls vencimientos_cheques with no parameters, so the result depends only on the
                // schema.
                return Modelo.EjecutarFuncion<TVencimientoCheque>(contexto, "vencimientos_cheques",
                                                  new System.Collections.Generic.Dictionary<string, object>
                                                        {

                                                        }).ToList();
            }
        }

        public IList<TVencimientoComprobante> ObtenerComprobantesParaEscritorio(string schema)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("es-AR");

            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Calls vencimientos_comprobantes with no parameters, with the same culture setup
                // as the other desk listings.
                return Modelo.EjecutarFuncion<TVencimientoComprobante>(contexto, "vencimientos_comprobantes",
                                                  new System.Collections.Generic.Dictionary<string, object>
                                                        {

                                                        }).ToList();
            }
        }


        /// <summary>
        /// Static converter shared by every call: it turns one data record into a dictionary
        /// through the ToIDictionary extension, and TotalesUnidadesPmE uses it as its row
        /// materializer.
        /// </summary>
        private static readonly Func<IDataRecord, IDictionary<string, object>> FuncMaterializeIDictionary = r => r.ToIDictionary();

        #endregion
    }
}
