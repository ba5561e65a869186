/*
 * Reads and writes consortium records and their per-consortium settings for a given schema, with
 * each method opening its own context through Modelo.ObtenerContexto and disposing it before
 * returning. Saving a new consortium also inserts its first open period and a principal
 * liquidation group, and GenerarGrupos later renames that principal group to the first group it is
 * given. Print configuration is built in layers: the stored row, then the administration's print
 * styles, then fixed numbers. Text templates fall back to a shared row whose id_consorcio is -1.
 */
using ModeloDatos;
using ModeloDatos.Tipos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        /// <summary>
        /// Creates a consortium when esNuevo is true, or updates the row with code cdConsorcio
        /// otherwise. In both cases every descriptive field is then overwritten from the
        /// parameters. Any exception inside, including the duplicate-code check, reaches the caller
        /// only as a FaultException&lt;string&gt; that carries the exception message.
        /// </summary>
        public void GuardarConsorcio(string schema, int idUsuario, string periodoInicial, bool esNuevo, int cdConsorcio, string dsConsorcioNombre, string dsConsorcioAbrev, string dsConsorcioDescripcion, string dsConsorcioAdministracion,
            int idAdministracion, string dsConsorcioDireccion, string noConsorcioCpostal, int cdConsorcioLocalidad, string dsConsorcioCuit, string dsConsorcioSuterh, decimal pcInteres, bool lgGranContrib, bool lgAdministracion, short qtUnidad, string dsLiquidaPie1, string dsAvisoTitulo, string dsLiquidaPie2, string dsAvisoSubtitulo,
            string dsAvisoPie, string dsRptLiquida1, bool lgReciboProvisorio, string dsRptLiquida2, bool lgSic, short noVence, bool lgSeparaPeriodo, string cdValorCobranza, short idFormularioLiquida, short idFormularioDistrib, short idFormularioRecProv, string dsAdminNombre, short idFormularioAvisoVcto, string dsAdminDireccion,
            string noAdminTelefono, bool activo, bool empleador, string matricula, string observaciones, short categoria, int id_administrador, string encabezadoLiquidacion, string encabezadoDistribucion, bool liquidaPeriodoAdelantado,
            decimal interes2)
        {
            // The culture change is not restored, so invariant formatting stays in effect on the
            // calling thread after this method returns.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            // The message is kept here and thrown only after the using block ends, so the fault is
            // raised after the context has been disposed.
            string error = string.Empty;
            try
            {
                using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
                {
                    consorcios consorcio;

                    if (esNuevo)
                    {
                        // Codes are chosen by the caller, so an existing row with the same code
                        // rejects the insert before anything is added.
                        var c = contexto.consorcios.FirstOrDefault(cons => cons.CD_CONSORCIO == cdConsorcio);
                        if (c != null) throw new Exception("El código ingresado se encuentra en uso.");

                        consorcio = new consorcios()
                        {
                            CD_CONSORCIO = cdConsorcio
                        };
                        contexto.consorcios.Add(consorcio);

                        // The first period opens now and is in progress and unlocked. Its due date
                        // and next cut both fall one calendar month later through AddMonths, which
                        // moves the 31st to the last day of a shorter month. It takes the
                        // consortium's interest rate pcInteres.
                        periodos periodoInit = new periodos()
                        {
                            apertura = DateTime.Now,
                            aRecaudar = 0,
                            recaudado = 0,
                            bloqueado = false,
                            cerrado = false,
                            enCurso = true,
                            expensaGenerada = false,
                            idConsorcio = cdConsorcio,
                            idUsuario = idUsuario,
                            ingresoBloqueado = false,
                            interesGenerado = false,
                            periodo = periodoInicial,
                            vencimiento = DateTime.Now.AddMonths(1),
                            interes = pcInteres,
                            proximoCorte = DateTime.Now.AddMonths(1)
                        };
                        contexto.periodos.Add(periodoInit);

                        // The group marked principal is the one GenerarGrupos looks up and renames
                        // when it receives its first group, so every new consortium starts with
                        // exactly one such group.
                        liquida_grupos grupo = new liquida_grupos()
                        {
                            id = -1,
                            CD_CONSORCIO = cdConsorcio,
                            CD_LIQUIDA_GRUPO = "GA",
                            CD_LIQUIDA_GRUPO_REF = 0,
                            DS_LIQUIDA_GRUPO = "Grupo A",
                            LG_ANULADO = false,
                            LG_SECUNDARIO = false,
                            NO_DIS_SUBRUBRO = 0,
                            NO_DIS_UNIDAD = 0,
                            NO_ORDEN = 0,
                            NO_ORDEN_CALCULO = 0,
                            principal = true,
                            QT_REDONDEO = 2,
                            TP_REDONDEO = "N"
                        };
                        contexto.liquida_grupos.Add(grupo);
                    }
                    else
                    {
                        consorcio = contexto.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == cdConsorcio);
                    }

                    // These assignments cover both paths, so a new consortium gets its data here
                    // before the single SaveChanges below.
                    consorcio.idAdministracion = idAdministracion;
                    consorcio.LG_GRAN_CONTRIB = lgGranContrib;
                    consorcio.LG_ADMINISTRACION = lgAdministracion;
                    consorcio.LG_RECIBO_PROVISORIO = lgReciboProvisorio;
                    consorcio.LG_SIC = lgSic;
                    consorcio.LG_SEPARA_PERIODO = lgSeparaPeriodo;
                    consorcio.activo = activo;
                    consorcio.empleador = empleador;
                    consorcio.CD_CONSORCIO_LOCALIDAD = cdConsorcioLocalidad;
                    consorcio.CD_VALOR_COBRANZA = cdValorCobranza;
                    consorcio.DS_ADMIN_DIRECCION = dsAdminDireccion;
                    consorcio.DS_ADMIN_NOMBRE = dsAdminNombre;
                    consorcio.DS_AVISO_PIE = dsAvisoPie;
                    consorcio.DS_AVISO_SUBTITULO = dsAvisoSubtitulo;
                    consorcio.DS_AVISO_TITULO = dsAvisoTitulo;
                    consorcio.DS_CONSORCIO_ABREV = dsConsorcioAbrev;
                    consorcio.DS_CONSORCIO_ADMINISTRACION = dsConsorcioAdministracion;
                    consorcio.DS_CONSORCIO_CUIT = dsConsorcioCuit;
                    consorcio.DS_CONSORCIO_DESCRIPCION = dsConsorcioDescripcion;
                    consorcio.DS_CONSORCIO_DIRECCION = dsConsorcioDireccion;
                    consorcio.DS_CONSORCIO_NOMBRE = dsConsorcioNombre;
                    consorcio.DS_CONSORCIO_SUTERH = dsConsorcioSuterh;
                    consorcio.DS_LIQUIDA_PIE1 = dsLiquidaPie1;
                    consorcio.DS_LIQUIDA_PIE2 = dsLiquidaPie2;
                    consorcio.DS_RPT_LIQUIDA1 = dsRptLiquida1;
                    consorcio.DS_RPT_LIQUIDA2 = dsRptLiquida2;
                    consorcio.ID_FORMULARIO_AVISO_VCTO = idFormularioAvisoVcto;
                    consorcio.ID_FORMULARIO_DISTRIB = idFormularioDistrib;
                    consorcio.ID_FORMULARIO_LIQUIDA = idFormularioLiquida;
                    consorcio.ID_FORMULARIO_REC_PROV = idFormularioRecProv;
                    consorcio.NO_ADMIN_TELEFONO = noAdminTelefono;
                    consorcio.NO_CONSORCIO_CPOSTAL = noConsorcioCpostal;
                    consorcio.NO_VENCE = noVence;
                    consorcio.PC_INTERES = pcInteres;
                    consorcio.QT_UNIDAD = qtUnidad;
                    consorcio.matricula = matricula;
                    consorcio.observaciones = observaciones;
                    consorcio.categoria = categoria;
                    consorcio.id_administrador = id_administrador;
                    consorcio.encabezado_liquidacion = encabezadoLiquidacion;
                    consorcio.encabezado_distribucion = encabezadoDistribucion;
                    consorcio.liquida_periodo_adelantado = liquidaPeriodoAdelantado;
                    consorcio.PC_INTERES_2 = interes2;

                    // One SaveChanges stores the consortium, its period and its group together, so
                    // a failure leaves none of them saved.
                    contexto.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Only the message survives; the exception type and stack trace are not passed on.
                error = ex.Message;
            }

            if (!string.IsNullOrEmpty(error))
            {
                // FaultException<string> from System.ServiceModel sends the message to the service
                // client as the fault detail.
                throw new System.ServiceModel.FaultException<string>(error);
            }
        }

        /// <summary>
        /// Returns the consortium with code cdConsorcio, or null when no row has that code.
        /// </summary>
        public consorcios CargarConsorcio(string schema, int cdConsorcio)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                return contexto.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == cdConsorcio);
            }
        }

        /// <summary>
        /// Returns consortiums ordered by code. An idConsorcio of -1 or lower means all codes, and
        /// a mostrarAdministracion of false drops code 0. For example, (-1, false) returns every
        /// code except 0, and (7, true) returns only code 7. Unit counts and administrator names
        /// are then filled in memory and are not saved, because SaveChanges is never called.
        /// </summary>
        public IList<consorcios> ConsorciosParaListado(string schema, int idConsorcio, bool mostrarAdministracion)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                var consorcios = contexto.consorcios.Where(cons => (mostrarAdministracion ? true : (cons.CD_CONSORCIO != 0)) && ((idConsorcio > -1) ? (cons.CD_CONSORCIO == idConsorcio) : true))
                    .OrderBy(cons => cons.CD_CONSORCIO).ToList();
                // Every unit of the schema is loaded once, and the count for each consortium is
                // then taken in memory.
                var unidades = contexto.unidades.ToList();
                // Only the users set as administrators of the listed consortiums are fetched.
                var uids = consorcios.Select(c => c.id_administrador).ToList();
                var users = contexto.usuarios.Where(u => uids.Contains(u.ID_USUARIO)).ToList();
                foreach (var con in consorcios)
                {
                    // Counts units whose type is anything other than "PT", including units with no
                    // type. For example, 10 units of which 2 are "PT" give QT_UNIDAD 8. The count
                    // is cast to short.
                    con.QT_UNIDAD = (short)unidades.Count(u => u.CD_CONSORCIO == con.CD_CONSORCIO && (u.CD_UNIDAD_TIPO != "PT" || u.CD_UNIDAD_TIPO == null));
                    // An administrator id with no matching user gives an empty name.
                    con.DS_ADMIN_NOMBRE = users != null ? users.FirstOrDefault(u => u.ID_USUARIO == con.id_administrador)?.DS_USUARIO ?? "" : "";
                }
                return consorcios;
            }
        }

        /// <summary>
        /// Returns the consortiums whose codes are in idsConsorcios, with no ordering applied, and
        /// overwrites QT_UNIDAD with the same unit count used by ConsorciosParaListado. An empty
        /// array gives an empty list.
        /// </summary>
        public IList<consorcios> ListaConsorcios(string schema, int[] idsConsorcios)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                var consorcios = contexto.consorcios.Where(c => idsConsorcios.Contains(c.CD_CONSORCIO)).ToList();

                var unidades = contexto.unidades.ToList();
                foreach (var con in consorcios)
                {
                    con.QT_UNIDAD = (short)unidades.Count(u => u.CD_CONSORCIO == con.CD_CONSORCIO && (u.CD_UNIDAD_TIPO != "PT" || u.CD_UNIDAD_TIPO == null));
                }

                return consorcios;
            }
        }

        /// <summary>
        /// Returns the balance, paid expenses and accrued expenses for one consortium and period.
        /// These come from the database function saldo_gastos_devengados_consorcio.
        /// </summary>
        public Dictionary<string, decimal> SaldoYGastosConsorcio(string schema, int idConsorcio, string idPeriodo)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                // A null, empty or whitespace period is replaced by the consortium's current
                // period, obtained from ObtenerPeriodoActualConsorcio.
                if (string.IsNullOrWhiteSpace(idPeriodo))
                {
                    idPeriodo = ObtenerPeriodoActualConsorcio(schema, idConsorcio).periodo;
                }

                // The function's result is read as an array, and its first three positions are
                // mapped to keys by index.
                var retorno = Modelo.EjecutarFuncionEscalar<decimal[]>(contexto, "saldo_gastos_devengados_consorcio", new Dictionary<string, object>() { { "id_consorcio", idConsorcio }, { "id_periodo", idPeriodo } }, true, false);

                return new Dictionary<string, decimal>
                {
                    { "saldo", retorno[0] },
                    { "gastos_pagados", retorno[1] },
                    { "gastos_devengados", retorno[2] }
                };
            }
        }

        /// <summary>
        /// Builds the print configuration for one consortium. The administration is found by
        /// matching its nombreDb to the schema, and idAdmin stays -1 when none matches. That
        /// administration's print styles are then used to fill every section that is not set to be
        /// kept.
        /// </summary>
        public consorcios_config CargarConfiguracionConsorcio(string schema, int idConsorcio)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                int idAdmin = -1;
                var adminData = contexto.administraciones.FirstOrDefault(a => a.nombreDb == schema);
                if (adminData != null)
                    idAdmin = adminData.id;
                var estilos = contexto.estilos_impresion.FirstOrDefault(e => e.id_administracion == idAdmin);
                var retorno = contexto.consorcios_config.FirstOrDefault(c => c.id_consorcio == idConsorcio);

                // With no stored row, a fresh configuration is returned without being saved.
                // Saving it is left to GuardarConfiguracionConsorcio.
                if (retorno == null)
                {
                    retorno = new consorcios_config();

                    retorno.id_consorcio = idConsorcio;

                    retorno.dist_columnas_ocultas = "";

                    retorno.avi_man_cuerpos = 0;

                    retorno.avi_int_tipo = 0;
                    retorno.avi_int_cuerpos = 0;
                    retorno.avi_int_altura = 0;
                    retorno.avi_int_ubicacion = 0;
                    retorno.avi_int_reporte = 0;

                    retorno.rec_man_cuerpos = 0;

                    retorno.usar_pago_facil = false;
                    retorno.codigo_pago_facil = 0;

                    // The single set of administration styles supplies page size, font size,
                    // orientation, letterhead and margins to each section, where that section has
                    // such a field. The avi_int section receives margins only.
                    if (estilos != null)
                    {
                        retorno.dist_tam_pagina = estilos.tamano_pagina;
                        retorno.dist_tam_letra = estilos.tamano_letra;
                        retorno.dist_apaisado = estilos.apaisado;
                        retorno.dist_membrete = estilos.usar_membrete;
                        retorno.dist_margen_superior = estilos.margen_superior;
                        retorno.dist_margen_inferior = estilos.margen_inferior;
                        retorno.dist_margen_izquierdo = estilos.margen_izquierdo;
                        retorno.dist_margen_derecho = estilos.margen_derecho;

                        retorno.liq_tam_pagina = estilos.tamano_pagina;
                        retorno.liq_tam_letra = estilos.tamano_letra;
                        retorno.liq_margen_superior = estilos.margen_superior;
                        retorno.liq_margen_inferior = estilos.margen_inferior;
                        retorno.liq_margen_izquierdo = estilos.margen_izquierdo;
                        retorno.liq_margen_derecho = estilos.margen_derecho;
                        retorno.liq_apaisado = estilos.apaisado;
                        retorno.liq_membrete = estilos.usar_membrete;

                        retorno.avi_man_margen_superior = estilos.margen_superior;
                        retorno.avi_man_margen_inferior = estilos.margen_inferior;
                        retorno.avi_man_margen_izquierdo = estilos.margen_izquierdo;
                        retorno.avi_man_margen_derecho = estilos.margen_derecho;
                        retorno.avi_man_tam_pagina = estilos.tamano_pagina;

                        retorno.avi_int_margen_superior = estilos.margen_superior;
                        retorno.avi_int_margen_inferior = estilos.margen_inferior;
                        retorno.avi_int_margen_izquierdo = estilos.margen_izquierdo;
                        retorno.avi_int_margen_derecho = estilos.margen_derecho;

                        retorno.rec_man_margen_superior = estilos.margen_superior;
                        retorno.rec_man_margen_inferior = estilos.margen_inferior;
                        retorno.rec_man_margen_izquierdo = estilos.margen_izquierdo;
                        retorno.rec_man_margen_derecho = estilos.margen_derecho;
                        retorno.rec_man_tam_pagina = estilos.tamano_pagina;
                    }
                    else
                    {
                        // Fixed fallbacks are font size 5 and margins of 1, with a left margin of
                        // 0.5 for distribution, both notice layouts and the receipt. Liquidation
                        // keeps a left margin of 1. The page sizes for avi_man and rec_man are set
                        // to 0.
                        retorno.dist_tam_letra = 5;
                        retorno.dist_margen_superior = 1;
                        retorno.dist_margen_inferior = 1;
                        retorno.dist_margen_izquierdo = 0.5M;
                        retorno.dist_margen_derecho = 1;

                        retorno.liq_tam_letra = 5;
                        retorno.liq_margen_superior = 1;
                        retorno.liq_margen_inferior = 1;
                        retorno.liq_margen_izquierdo = 1;
                        retorno.liq_margen_derecho = 1;

                        retorno.avi_man_margen_superior = 1;
                        retorno.avi_man_margen_inferior = 1;
                        retorno.avi_man_margen_izquierdo = 0.5M;
                        retorno.avi_man_margen_derecho = 1;
                        retorno.avi_man_tam_pagina = 0;

                        retorno.avi_int_margen_superior = 1;
                        retorno.avi_int_margen_inferior = 1;
                        retorno.avi_int_margen_izquierdo = 0.5M;
                        retorno.avi_int_margen_derecho = 1;

                        retorno.rec_man_margen_superior = 1;
                        retorno.rec_man_margen_inferior = 1;
                        retorno.rec_man_margen_izquierdo = 0.5M;
                        retorno.rec_man_margen_derecho = 1;
                        retorno.rec_man_tam_pagina = 0;
                    }
                }
                else if (estilos != null)
                {
                    if (!retorno.dist_integrar.HasValue)
                    {
                        retorno.dist_tam_pagina = estilos.tamano_pagina;
                        retorno.dist_tam_letra = estilos.tamano_letra;
                        retorno.dist_apaisado = estilos.apaisado;
                        retorno.dist_membrete = estilos.usar_membrete;
                        retorno.dist_margen_superior = estilos.margen_superior;
                        retorno.dist_margen_inferior = estilos.margen_inferior;
                        retorno.dist_margen_izquierdo = estilos.margen_izquierdo;
                        retorno.dist_margen_derecho = estilos.margen_derecho;
                    }

                    // Liquidation is refreshed only when both liq_fin_integrar and
                    // liq_pat_integrar are null. If either one has a value, the stored liquidation
                    // layout is kept.
                    if (!retorno.liq_fin_integrar.HasValue)
                    {
                        if (!retorno.liq_pat_integrar.HasValue)
                        {
                            retorno.liq_tam_pagina = estilos.tamano_pagina;
                            retorno.liq_tam_letra = estilos.tamano_letra;
                            retorno.liq_margen_superior = estilos.margen_superior;
                            retorno.liq_margen_inferior = estilos.margen_inferior;
                            retorno.liq_margen_izquierdo = estilos.margen_izquierdo;
                            retorno.liq_margen_derecho = estilos.margen_derecho;
                            retorno.liq_apaisado = estilos.apaisado;
                            retorno.liq_membrete = estilos.usar_membrete;
                        }
                    }

                    if (!retorno.avi_man_integrar.HasValue)
                    {
                        retorno.avi_man_margen_superior = estilos.margen_superior;
                        retorno.avi_man_margen_inferior = estilos.margen_inferior;
                        retorno.avi_man_margen_izquierdo = estilos.margen_izquierdo;
                        retorno.avi_man_margen_derecho = estilos.margen_derecho;
                        retorno.avi_man_tam_pagina = estilos.tamano_pagina;
                        // Refreshing a section also resets its body count, and for avi_int its
                        // type, height, position and report, to 0.
                        retorno.avi_man_cuerpos = 0;
                    }

                    if (!retorno.avi_int_integrar.HasValue)
                    {
                        retorno.avi_int_margen_superior = estilos.margen_superior;
                        retorno.avi_int_margen_inferior = estilos.margen_inferior;
                        retorno.avi_int_margen_izquierdo = estilos.margen_izquierdo;
                        retorno.avi_int_margen_derecho = estilos.margen_derecho;
                        retorno.avi_int_tipo = 0;
                        retorno.avi_int_cuerpos = 0;
                        retorno.avi_int_altura = 0;
                        retorno.avi_int_ubicacion = 0;
                        retorno.avi_int_reporte = 0;
                    }

                    if (!retorno.rec_man_integrar.HasValue)
                    {
                        retorno.rec_man_margen_superior = estilos.margen_superior;
                        retorno.rec_man_margen_inferior = estilos.margen_inferior;
                        retorno.rec_man_margen_izquierdo = estilos.margen_izquierdo;
                        retorno.rec_man_margen_derecho = estilos.margen_derecho;
                        retorno.rec_man_tam_pagina = estilos.tamano_pagina;
                        retorno.rec_man_cuerpos = 0;
                    }
                }
                else
                {
                    if (!retorno.dist_integrar.HasValue)
                    {
                        retorno.dist_tam_letra = 5;
                        retorno.dist_margen_superior = 1;
                        retorno.dist_margen_inferior = 1;
                        retorno.dist_margen_izquierdo = 0.5M;
                        retorno.dist_margen_derecho = 1;
                    }

                    if (!retorno.liq_fin_integrar.HasValue)
                    {
                        if (!retorno.liq_pat_integrar.HasValue)
                        {
                            retorno.liq_tam_letra = 5;
                            retorno.liq_margen_superior = 1;
                            retorno.liq_margen_inferior = 1;
                            retorno.liq_margen_izquierdo = 1;
                            retorno.liq_margen_derecho = 1;
                        }
                    }

                    if (!retorno.avi_man_integrar.HasValue)
                    {
                        retorno.avi_man_margen_superior = 1;
                        retorno.avi_man_margen_inferior = 1;
                        retorno.avi_man_margen_izquierdo = 0.5M;
                        retorno.avi_man_margen_derecho = 1;
                        retorno.avi_man_tam_pagina = 0;
                        retorno.avi_man_cuerpos = 0;
                    }

                    if (!retorno.avi_int_integrar.HasValue)
                    {
                        retorno.avi_int_margen_superior = 1;
                        retorno.avi_int_margen_inferior = 1;
                        retorno.avi_int_margen_izquierdo = 0.5M;
                        retorno.avi_int_margen_derecho = 1;
                        retorno.avi_int_tipo = 0;
                        retorno.avi_int_cuerpos = 0;
                        retorno.avi_int_altura = 0;
                        retorno.avi_int_ubicacion = 0;
                        retorno.avi_int_reporte = 0;
                    }

                    if (!retorno.rec_man_integrar.HasValue)
                    {
                        retorno.rec_man_margen_superior = 1;
                        retorno.rec_man_margen_inferior = 1;
                        retorno.rec_man_margen_izquierdo = 0.5M;
                        retorno.rec_man_margen_derecho = 1;
                        retorno.rec_man_tam_pagina = 0;
                        retorno.rec_man_cuerpos = 0;
                    }
                }

                // The object may hold values refreshed from the styles that differ from the stored
                // row. Those values are only persisted if the caller saves it.
                return retorno;
            }
        }

        /// <summary>
        /// Inserts the configuration or updates the existing row found by id_consorcio, copying
        /// every scalar value from config onto it. Returns false on any exception and gives no
        /// detail about the cause.
        /// </summary>
        public bool GuardarConfiguracionConsorcio(string schema, consorcios_config config)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                try
                {
                    var cConfig = contexto.consorcios_config.FirstOrDefault(c => c.id_consorcio == config.id_consorcio);
                    if (cConfig == null)
                    {
                        contexto.consorcios_config.Add(config);
                    }
                    else
                    {
                        contexto.Entry(cConfig).CurrentValues.SetValues(config);
                    }

                    contexto.SaveChanges();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// Returns a three-element list of title, body and footer, in that order, for the given
        /// text type. The consortium's own row is used when it exists, and the shared row with
        /// id_consorcio -1 is used otherwise.
        /// </summary>
        public IList<string> CargarTextosConsorcio(string schema, int idConsorcio, int idTipo)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                var textos = contexto.consorcios_textos.FirstOrDefault(t => t.id_consorcio == idConsorcio && t.tipo_texto == idTipo);
                if (textos == null)
                {
                    textos = contexto.consorcios_textos.FirstOrDefault(t => t.id_consorcio == -1 && t.tipo_texto == idTipo);
                }
                return new List<string> { textos.titulo, textos.cuerpo, textos.pie };
            }
        }

        /// <summary>
        /// Inserts or updates the text of one type for one consortium. It returns true whenever it
        /// completes; a save exception propagates to the caller rather than producing false.
        /// </summary>
        public bool GuardarTextosConsorcio(string schema, int idConsorcio, int idTipo, string encabezado, string cuerpo, string pie)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                var nuevo = new consorcios_textos()
                {
                    id_consorcio = idConsorcio,
                    tipo_texto = idTipo,
                    titulo = encabezado,
                    cuerpo = cuerpo,
                    pie = pie
                };

                var textos = contexto.consorcios_textos.FirstOrDefault(t => t.id_consorcio == idConsorcio && t.tipo_texto == idTipo);
                if (textos == null)
                {
                    contexto.consorcios_textos.Add(nuevo);
                }
                else
                {
                    // SetValues copies every property, key included. Copying the existing id first
                    // keeps the key unchanged, because otherwise the new object's default id would
                    // be written over the stored row's key.
                    nuevo.id = textos.id;
                    contexto.Entry(textos).CurrentValues.SetValues(nuevo);
                }

                contexto.SaveChanges();

                return true;
            }
        }

        /// <summary>
        /// Turns an ordered list of group codes and names into liquidation groups inside a
        /// ReadCommitted transaction. The first item renames the existing principal group, and each
        /// later item is inserted as a new group. Returns each group's id with its code.
        /// </summary>
        public IList<ComboItem> GenerarGrupos(string schema, int idConsorcio, IList<ComboItemStr> grupos)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                using (var transaction = contexto.Database.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        var items = new List<ComboItem>();
                        var i = 0;
                        foreach (var item in grupos)
                        {
                            var grupo = new liquida_grupos();
                            grupo.CD_CONSORCIO = idConsorcio;
                            grupo.principal = false;
                            // Post-increment gives this object NO_ORDEN equal to its position and
                            // leaves i one higher. That is why i == 1 identifies the first item.
                            // For example, three items rename the principal group and insert
                            // groups with NO_ORDEN 1 and 2.
                            grupo.NO_ORDEN = i++;
                            grupo.LG_ANULADO = false;
                            grupo.LG_SECUNDARIO = false;
                            grupo.QT_REDONDEO = 0;
                            grupo.CD_LIQUIDA_GRUPO_REF = -1;
                            grupo.NO_ORDEN_CALCULO = 0;
                            grupo.NO_DIS_UNIDAD = 0;
                            grupo.NO_DIS_SUBRUBRO = 0;
                            grupo.TP_REDONDEO = "N";

                            if (i == 1)
                            {
                                // For the first item, the object built above is discarded, and the
                                // principal group keeps its own order, rounding and other flags.
                                // Only its code and name change below.
                                grupo = contexto.liquida_grupos.FirstOrDefault(g => g.CD_CONSORCIO == idConsorcio && g.principal == true);
                            }
                            else
                            {
                                contexto.liquida_grupos.Add(grupo);
                            }

                            grupo.CD_LIQUIDA_GRUPO = item.ID;
                            grupo.DS_LIQUIDA_GRUPO = item.Nombre;

                            // Saving inside the loop means grupo.id has its post-save value when
                            // it is copied into the result.
                            contexto.SaveChanges();

                            items.Add(new ComboItem { ID = grupo.id, Nombre = grupo.CD_LIQUIDA_GRUPO });
                        }

                        contexto.SaveChanges();
                        transaction.Commit();
                        return items;
                    }
                    catch
                    {
                        // Leaving the using without Commit disposes the transaction, which rolls
                        // back every group saved so far. The caller then receives an empty list
                        // rather than an exception.
                        return new List<ComboItem>();
                    }
                }
            }
        }
        /// <summary>
        /// Runs the synchronous queries on a thread-pool task and returns one row per non-"PT" unit
        /// of the consortium. Each row holds the unit's id, name, titular count, owner name and
        /// type description.
        /// </summary>
        public async Task<IList<UnidadesListado>> EstadoConsorcio(string schema, int idConsorcio)
        {
            return await Task.Run(() =>
            {
                using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
                {
                    // This query is not materialized here and runs when the foreach enumerates it.
                    // All users and unit types are loaded into memory up front for the per-unit
                    // lookups.
                    var unidadesConsorcio = contexto.unidades.Where(u => u.CD_UNIDAD_TIPO != "PT" && u.CD_CONSORCIO == idConsorcio);
                    var listaUsuarios = contexto.usuarios.ToList();
                    var tipos = contexto.unidades_tipos.ToList();
                    List<UnidadesListado> retorno = new List<ModeloDatos.Tipos.UnidadesListado>();
                    #region Funcion Foreach
                    foreach (var u in unidadesConsorcio)
                    {
                        usuarios user; unidades_tipos tipo;
                        var p = new ModeloDatos.Tipos.UnidadesListado();
                        p.idUnidad = u.id_unidad;
                        p.Nombre = u.DS_UNIDAD;
                        p.DS_UNIDAD_NOMBRE = u.DS_UNIDAD_NOMBRE;
                        p.QT_TITULARES = u.QT_TITULARES;

                        user = listaUsuarios.FirstOrDefault(us => us.ID_USUARIO == u.ID_USUARIO);
                        // A unit whose user id matches no user gets an empty titular name.
                        if (user == null) p.titular = "";
                        else p.titular = user.DS_USUARIO;

                        tipo = tipos.FirstOrDefault(ti => ti.CD_UNIDAD_TIPO == u.CD_UNIDAD_TIPO);
                        // A unit type code with no matching description gives an empty type
                        // string.
                        if (tipo == null) p.tipo = "";
                        else p.tipo = tipo.DS_UNIDAD_TIPO;
                        retorno.Add(p);
                    }
                    #endregion 
                    return retorno;
                }
            });
        }
    }
}
