/*
 * Declares the WCF service contract through which clients reach this program's data, as one
 * interface whose operations are grouped into subject areas by the S-- and E-- marker comments.
 * Nearly every operation is a WebInvoke (an HTTP POST by default) with a Wrapped body. Each
 * parameter therefore travels as its own element named after it, so renaming a parameter or an
 * operation changes the wire format that existing clients send. Most operations take a schema
 * string first. They exchange ModeloDatos entities, T-prefixed row types or untyped dictionaries
 * of string to object. Operations that return Task and those that return plain values look the
 * same to a caller on the wire. The interface carries ErrorPolicyBehavior, and most operations
 * also carry ReferencePreservingDataContractFormat.
 */
using ModeloDatos;
using ModeloDatos.Reportes;
using ModeloDatos.Tipos;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using AdministracionGlobal.Ayudantes;

namespace ServicioDatos.Azure
{
    /// <summary>
    /// contrato de WCF
    /// </summary>
    [ServiceContract]
    [ErrorPolicyBehavior]
    public interface IService
    {

        // S-- administraciones


        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<administraciones> CargarAdministracion(string schema, int idAdministracion);

        /// <summary>
        /// Takes only an id and no schema argument, unlike CargarAdministracion above. The two
        /// cannot share one name as overloads, because WCF operation names must be unique within a
        /// contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<administraciones> CargarAdministracionPorId(int idAdministracion);


        /// <summary>
        /// Answers with a bool inside a Task. The service's changes to administracion do not travel
        /// back through a by-value argument, so the caller's copy is not updated by this call.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<bool> GuardarAdministracion(string schema, administraciones administracion);

        /// <summary>
        /// Returns TAdministracion rows, which are a different type from the administraciones
        /// entities that ListadoAdministracionesSimple returns for the same schema.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IList<TAdministracion>> ListadoAdministraciones(string schema);

        /// <summary>
        /// Takes the same single schema argument as ListadoAdministraciones, but the list is typed
        /// as the administraciones entity rather than as TAdministracion rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IList<administraciones>> ListadoAdministracionesSimple(string schema);

        /// <summary>
        /// Returns ComboItem entries wrapped in a Task. Like any IList result in this contract, the
        /// response may be an empty list or null, and callers handle both.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IList<ComboItem>> AdministracionesCombos(string schema);

        /// <summary>
        /// Unlike GuardarAdministracion, which answers only with a bool, this returns an
        /// administraciones instance. The caller reads any values the service assigned from the
        /// response, not from the object it sent.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<administraciones> AgregarAdministracion(string schema, administraciones administracion);

        // E-- administraciones



        // S-- anulaciones


        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TAnulaciones> ListadoAnulaciones(string schema, int tipo, int usuario, DateTime desde, DateTime hasta);


        // E-- anulaciones



        // S-- archivos


        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        archivos CargarArchivo(string schema, int idArchivo);



        /// <summary>
        /// tipoRelacion is Int16, so callers can pass only values from -32768 to 32767, while
        /// idRelacion is a full int. The result is a list of archivos for that pair.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<archivos> CargarArchivosRelacion(string schema, Int16 tipoRelacion, int idRelacion);

        /// <summary>
        /// Takes the same pair as CargarArchivosRelacion plus an Int16 lineaRelacion, which has the
        /// same -32768 to 32767 range. Callers holding line-level data use this variant.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<archivos> CargarArchivosLineaRelacion(string schema, Int16 tipoRelacion, int idRelacion, Int16 lineaRelacion);

        /// <summary>
        /// Returns an int rather than the stored entity. The archivo sent is not echoed back, so
        /// any value the service computes reaches the caller only through this result.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int GuardarArchivo(string schema, archivos archivo);

        /// <summary>
        /// Takes ComboRelacionesItem entries and answers with ComboSeleccionArchivos entries. The
        /// response is a separate list of a different type, so the input objects are not returned
        /// or changed.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboSeleccionArchivos> MovimientosConArchivos(string schema, IList<ComboRelacionesItem> movimientos);

        /// <summary>
        /// Works like MovimientosConArchivos but adds an Int16 tipoRelacion. The item list
        /// therefore keeps the same element type across relation kinds.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboSeleccionArchivos> ItemsConArchivos(string schema, Int16 tipoRelacion, IList<ComboRelacionesItem> items);

        /// <summary>
        /// Takes an old pair (int id, Int16 line) followed by a new pair. Both pairs have the same
        /// types, so a call that swaps viejo and nuevo compiles without any warning.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool MoverArchivosConIncidente(string schema, int idViejo, Int16 lineaVieja, int idNuevo, Int16 lineaNueva);

        /// <summary>
        /// Nine filters travel as separately named elements in the wrapped body. fechaDesde and
        /// fechaHasta are non-nullable DateTime values, so callers must send a concrete date for
        /// both bounds.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ArchivosParaListado> ListadoArchivos(string schema, Int16 tipoRelacion, int idUsuario, int idConsorcio, DateTime fechaDesde, DateTime fechaHasta, string nombre, string extension, string descripcion);
        // E-- archivos



        // S-- archivos_cobranzas
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        archivos_cobranzas CargarArchivoCobranza(string schema, int idArchivo);

        /// <summary>
        /// Looks up by the string nombre instead of the int id that CargarArchivoCobranza uses.
        /// Both return a single archivos_cobranzas, which may be null in the response.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        archivos_cobranzas CargarArchivoCobranzaPorNombre(string schema, string nombre);

        /// <summary>
        /// Sends id and nombre together with the plain int codes estado and condicion and a
        /// finalizado flag. Nothing in the signature limits which int codes a caller may send.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool ActualizarEstadoArchivoCobranza(string schema, int id, string nombre, int estado, int condicion, bool finalizado);

        /// <summary>
        /// Filters archivos_cobranzas entities by an int estado and the incluirFinalizados flag.
        /// Its element type is the same entity that CargarArchivoCobranza returns one at a time.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<archivos_cobranzas> ObtenerListadoArchivosCobranza(string schema, int estado, bool incluirFinalizados);


        /// <summary>
        /// This differs from ObtenerListadoArchivosCobranza by the desde and hasta range and by leaving
        /// out each file's archivo content. Both
        /// operations stay on the contract under separate names because WCF operation names must be
        /// unique.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<archivos_cobranzas> ObtenerArchivosCobranzas(string schema, int estado, bool incluirFinalizados, DateTime desde, DateTime hasta);



        // E-- archivos_cobranzas

        // S-- bancos
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarBanco(string schema, bancos banco);

        /// <summary>
        /// Keyed by a string codigo rather than by the int ids that most loaders in this contract
        /// use. The bancos it returns is the type GuardarBanco above accepts.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bancos CargarBanco(string schema, string codigo);

        /// <summary>
        /// Two adjacent bool flags shape the returned ComboItem list. A call that swaps
        /// mostrarTodas and mostrarNinguna compiles, because both have the same type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> BancosCuentasCombos(string schema, bool mostrarTodas, bool mostrarNinguna);
        // E-- bancos



        // S-- bancoscuentas

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarBancosCuentas(string schema, bancos_cuentas cuenta);

        /// <summary>
        /// Returns one bancos_cuentas for an int idCuenta. GuardarBancosCuentas takes the same
        /// entity type, so a value read here can be edited and sent back.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bancos_cuentas CargarCuentaBancaria(string schema, int idCuenta);

        /// <summary>
        /// Has the same signature and element type as ObtenerBancosCuentas in the listados section.
        /// Only the operation name differs on the wire.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<bancos_cuentas> ListaCuentasBancarias(string schema);

        /// <summary>
        /// Keyed by the consorcio id instead of an account id, yet returns a single bancos_cuentas
        /// rather than a list. Callers handle a null response.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bancos_cuentas CargarCuentaBancariaDeConsorcio(string schema, int idConsorcio);
        // E-- bancoscuentas

        // S-- cajas
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        cajas CargarCaja(string schema, int idCaja);


        /// <summary>
        /// Returns only a bool. The cajas instance the caller sent is passed by value and is not
        /// updated by the call.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarCaja(string schema, cajas caja);


        /// <summary>
        /// Returns ComboItem entries. Apart from schema, the only filter is the mostrarInactivas
        /// flag.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> ObtenerCajas(string schema, bool mostrarInactivas);

        /// <summary>
        /// Returns a bool for one idCaja. The call is a separate round trip from any operation that
        /// changes that caja.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool PuedeAnularCaja(string schema, int idCaja);
        // E-- cajas

        // S-- categoria
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<categoria> ListadoCategorias(string schema, int idAdministracion);

        /// <summary>
        /// Returns one categoria by its int id, whereas ListadoCategorias above filters by
        /// idAdministracion instead.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        categoria CargarCategoria(string schema, int idCategoria);

        /// <summary>
        /// Returns an int instead of the categoria. Any value the service sets on cat reaches the
        /// caller only through this result.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int GuardarCategoria(string schema, categoria cat);


        /// <summary>
        /// Returns bool?, so callers must handle three outcomes separately: true, false and null.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool? EliminarCategoria(string schema, int idCategoria);

        /// <summary>
        /// Uses the same idAdministracion filter as ListadoCategorias but answers with ComboItem
        /// entries instead of full categoria entities.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> CategoriasCombos(string schema, int idAdministracion);
        // E-- categoria

        // S-- cobranzas
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TUnidadesCbtesParaCobranzas> ComprobantesParaCobranzas(string schema, int idConsorcio, string idUnidad, DateTime fecha, bool calcularIntereses);

        /// <summary>
        /// periodo is a string, not a date, and mostrar_anulados is the only flag.
        /// ReporteCobranzaNuevo returns the same List&lt;TReporteCobranza&gt; element type with
        /// more filters.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        List<TReporteCobranza> ReporteCobranza(string schema, int consorcio, string periodo, int usuario, bool mostrar_anulados);

        /// <summary>
        /// Extends the filters of ReporteCobranza with especial, unidad and a non-nullable
        /// desde/hasta DateTime range. It drops the mostrar_anulados flag.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        List<TReporteCobranza> ReporteCobranzaNuevo(string schema, int consorcio, string periodo, int usuario, int especial, string unidad, DateTime desde, DateTime hasta);


        /// <summary>
        /// cbtes is a Dictionary&lt;int, decimal&gt;, which cannot hold the same int key twice.
        /// Adding a repeated comprobante id with Add throws ArgumentException, so duplicates must
        /// be resolved before the call is built.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool PuedeCobrarse(string schema, Dictionary<int, decimal> cbtes, List<TComprobacionPago> recibos);

        /// <summary>
        /// Returns an int array for one movement id. Both an empty array and a null array are
        /// possible responses, so callers check for null before reading Length.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int[] ObtenerRecibosMovimiento(string schema, int idMovimiento);
        // E-- cobranzas

        //S-- cobranzas
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TCobranzaPorConcepto> ObtenerCobranzasPorConcepto(string schema, int idConsorcio, string idUnidad, string desde, string hasta, Int16 agrupacion);
        //E-- cobranzas

        // S-- cobranzaspt2
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string GuardarCobranza(string schema, IList<TUnidadesCbtesParaCobranzas> cbtes, IList<LineaPago> lineasPago, decimal totalValores, decimal totalEfectivo, decimal totalPago, bool PagoCompensado, decimal totalACuenta, int idUsuario, int idCaja, int consorcio, string unidad, DateTime? fecha);
        // E-- cobranzaspt2

        // S-- cobranzas_archivo

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        KeyValuePair<int, IList<TMoroso>> ObtenerUnidadesConSaldoDeArchivo(string schema, IList<string> unidades, archivos_cobranzas archivo);

        /// <summary>
        /// Returns an int, not the bool that many writes here use. idUsuario and idCaja travel
        /// alongside the movement id as their own elements.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int AnularCobranza(string schema, int idMovimiento, int idUsuario, int idCaja);

        /// <summary>
        /// Takes only consorcio, usuario and caja ids and returns a bool. No list of units is sent,
        /// so the set of units it acts on is not chosen by the caller.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool AplicarSaldoNegativoUnidades(string schema, int idConsorcio, int idUsuario, int idCaja);

        /// <summary>
        /// Each result row is a Dictionary&lt;string, object&gt;. Under data contract
        /// serialization, object values serialize only as types the serializer knows, so a new
        /// value type can fail at runtime rather than at compile time.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<System.Collections.Generic.Dictionary<string, object>> ObtenerCobranzasDeArchivo(string schema, int idArchivo, IList<MedioPago> configTodos);
        // E-- cobranzas_archivo

        // S-- conceptofacturacion
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        conceptosfacturacion CargarConceptoFacturacion(string schema, int idConcepto);

        /// <summary>
        /// Returns a conceptosfacturacion rather than a flag. The saved state, including anything
        /// the service sets, arrives as a new instance instead of updating the argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        conceptosfacturacion GuardarConceptoFacturacion(string schema, conceptosfacturacion concepto);

        /// <summary>
        /// Takes and returns lists of the same entity type. Nothing in the signature ties the order
        /// or length of the output to the input list.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<conceptosfacturacion> GenerarConceptosFacturacion(string schema, IList<conceptosfacturacion> conceptos);

        /// <summary>
        /// Returns the conceptosfacturacion entities for one consorcio.
        /// CargarConceptosFacturacionParaPorcentajes and CargarConceptosFacturacionParaConsulta are
        /// variants that take the same idConsorcio.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<conceptosfacturacion> CargarConceptosFacturacionConsorcio(string schema, int idConsorcio);
        // E-- conceptofacturacion

        // S-- conceptofacturacionpt1
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<conceptosfacturacion> CargarConceptosFacturacionParaPorcentajes(string schema, int idConsorcio);
        // E-- conceptofacturacionpt1

        // S-- conceptofacturacionpt2
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<liquida_grupo_unidades> CargarPorcentajesConceptos(string schema, int idConsorcio);

        /// <summary>
        /// Takes the same idConsorcio key as CargarConceptosFacturacionConsorcio plus
        /// incluirGenericos, a required flag that every caller sets explicitly.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<conceptosfacturacion> CargarConceptosFacturacionParaConsulta(string schema, int idConsorcio, bool incluirGenericos);

        /// <summary>
        /// The result is a dictionary keyed by string, and each value is a list of row
        /// dictionaries. Reading a key the service did not emit through the indexer throws
        /// KeyNotFoundException on the client, not a fault.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IDictionary<string, IList<IDictionary<string, object>>>> CargarPorcentajesConceptosConsorcio(string schema, int idConsorcio);

        // E-- conceptofacturacionpt2

        // S-- conceptofacturacionpt3

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarPorcentajesConceptos(string schema, IList<liquida_grupo_unidades> porcentajes);

        /// <summary>
        /// porcentajes travels as List&lt;Dictionary&lt;string, object&gt;&gt; rather than as the
        /// typed liquida_grupo_unidades list that GuardarPorcentajesConceptos takes. A mistyped key
        /// is therefore not caught at compile time.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarPorcentajesConceptosNuevo(string schema, int idConsorcio, List<Dictionary<string, object>> porcentajes);

        /// <summary>
        /// Returns an untyped listing in which each IDictionary&lt;string, object&gt; row holds
        /// object values. Callers cast each field to the type they expect, and a wrong cast fails
        /// only at runtime.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<IDictionary<string, object>> CargarConceptosFacturacionListadoConsorcio(string schema, int idConsorcio);


        /// <summary>
        /// Takes the same idConsorcio as CargarPorcentajesConceptosConsorcio but returns a flat row
        /// list inside a Task instead of a keyed dictionary of lists.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IList<IDictionary<string, object>>> CargarPorcentajesConceptosConsorcioReporte(string schema, int idConsorcio);
        // E-- conceptofacturacionpt3

        // S--  conceptosalariales
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        [Description("Carga la lista de conceptos activos para un consorcio o todos los de una administración")]
        IList<ListaConceptos> ListadoConceptos(string schema, int idAdministracion, int tipo, int idConsorcio, int idProveedor, int origen);

        /// <summary>
        /// Takes the same six parameters as ListadoConcepts above, in the same order, but returns
        /// full conceptos_salariales entities instead of ListaConceptos rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<conceptos_salariales> ListadoConceptosCompletos(string schema, int idAdministracion, int tipo, int idConsorcio, int idProveedor, int origen);

        /// <summary>
        /// Twenty-three positional parameters travel as separately named elements. Many neighbours
        /// share a type, such as the Int16 origen, tipo and caracter or the run of bools, so
        /// swapped arguments compile; each Int16 accepts only -32768 to 32767.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Int32 GuardarConcepto(string schema, Int32 id, string nombre, Int16 origen, Int16 tipo, Int16 caracter, decimal montoBase, Int32 idFormula, Int32 idConvenio, Int16 uso, Int32 idAdministracion, Int32 idProveedor, Int32 idConsorcio, string contenidoFormula, decimal montoFormula, bool activo, bool aplican_deducciones, bool aplica_horas_extra, bool aplica_sac, bool aplica_vacaciones, bool descuento_por_licencia, bool sueldo_basico, string Data);

        /// <summary>
        /// Returns one conceptos_salariales. GuardarConceptoDirecto accepts this same type, whereas
        /// GuardarConcepto takes the fields one by one.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        [Description("Carga un concepto")]
        conceptos_salariales CargarConcepto(string schema, int idConcepto);

        /// <summary>
        /// Takes four int filters plus idEscala, none of them nullable. A caller that has no value
        /// for one of them must still send some int.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TConceptoParaLiquidacion> ConceptosParaLiquidacion(string schema, int idAdministracion, int idConsorcio, int idProveedor, int idEscala);

        /// <summary>
        /// Takes only schema and returns the origenes list.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<origenes> CargarOrigenes(string schema);

        /// <summary>
        /// Takes an int array of ids. The signature does not tie the order of the returned list to
        /// the order of the ids, so callers match results by their own fields.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<conceptos_salariales> CargarConceptosEnLiquidacionCalculo(string schema, int[] ids);

        /// <summary>
        /// Keyed by a single idLiquidacion, in contrast to CargarConceptosEnLiquidacionCalculo,
        /// which takes an explicit array of concept ids.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<conceptos_salariales> CargarConceptosEnLiquidacion(string schema, int idLiquidacion);

        /// <summary>
        /// Returns a string rather than an id or a flag, so callers interpret its text. The
        /// field-by-field GuardarConcepto returns an Int32 instead.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string GuardarConceptoDirecto(string schema, conceptos_salariales concepto);


        /// <summary>
        /// listaConceptos is passed as one string, not as a list. Any separators or format inside
        /// it must match what the service parses, and the type system does not check them.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string AltaMasivaDataConceptosAfip(string schema, int idAdministracion, string listaConceptos);

        /// <summary>
        /// Takes a decimal monto and an int idAfip for one concept id and answers with a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool ActualizarConceptoPorLinea(string schema, int id, decimal monto, int idAfip);
        // E-- conceptosalariales
        
        // S-- escala
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Tipos.Tipos.EscalaSalarialDTO CargarEscala(string schema, int idEscala);
        /// <summary>
        /// Has the same parameters and EscalaSalarialDTO return type as CargarEscala. It is kept
        /// under its own operation name because WCF contracts cannot overload by name.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Tipos.Tipos.EscalaSalarialDTO CargarEscalaOVigente(string schema, int idEscala);
        /// <summary>
        /// Returns ComboItemVigente entries, which are a different item type from the ComboItem
        /// that most combo operations in this contract return.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItemVigente> EscalasCombo(string schema);
        // E-- escala

        // S-- conciliaciones
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        TConciliacionesConSaldos ListadoConciliaciones(string schema, int cuenta, string periodoDesde, string periodoHasta, bool? estado);

        /// <summary>
        /// cuenta travels beside the list as its own element rather than inside each
        /// TConciliaciones.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarConciliaciones(string schema, IList<TConciliaciones> conciliaciones, int cuenta);

        /// <summary>
        /// Uses the same filters as ListadoConciliaciones, including the nullable estado, but
        /// returns the bare TConciliaciones list without the wrapper type that carries saldos.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TConciliaciones> ListadoConciliacionesSinSaldos(string schema, int cuenta, string periodoDesde, string periodoHasta, bool? estado);

        // E-- conciliaciones

        // S--consorcios
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        [FaultContract(typeof(string))]
        void GuardarConsorcio(string schema, int idUsuario, string periodoInicial, bool esNuevo, int cdConsorcio, string dsConsorcioNombre, string dsConsorcioAbrev, string dsConsorcioDescripcion, string dsConsorcioAdministracion, Int32 idAdministracion, string dsConsorcioDireccion, string noConsorcioCpostal, Int32 cdConsorcioLocalidad, string dsConsorcioCuit, string dsConsorcioSuterh, decimal pcInteres, bool lgGranContrib, bool lgAdministracion,
Int16 qtUnidad, string dsLiquidaPie1, string dsAvisoTitulo, string dsLiquidaPie2, string dsAvisoSubtitulo, string dsAvisoPie, string dsRptLiquida1, bool lgReciboProvisorio, string dsRptLiquida2, bool lgSic, Int16 noVence, bool lgSeparaPeriodo, string cdValorCobranza, Int16 idFormularioLiquida, Int16 idFormularioDistrib, Int16 idFormularioRecProv, string dsAdminNombre,
Int16 idFormularioAvisoVcto, string dsAdminDireccion, string noAdminTelefono, bool activo, bool empleador, string matricula, string observaciones, Int16 categoria, Int32 id_administrador, string encabezadoLiquidacion, string encabezadoDistribucion, bool liquidaPeriodoAdelantado, decimal interes2);

        /// <summary>
        /// Returns one consorcios by cdConsorcio. GuardarConsorcioDirecto accepts this same entity
        /// type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        consorcios CargarConsorcio(string schema, int cdConsorcio);

        /// <summary>
        /// Takes a single idConsorcio and a mostrarAdministracion flag, yet returns a list of
        /// consorcios rather than one entity.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<consorcios> ConsorciosParaListado(string schema, int idConsorcio, bool mostrarAdministracion);

        /// <summary>
        /// Takes an int array of ids, for which a null or an empty array is a legal request body.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<consorcios> ListaConsorcios(string schema, int[] idsConsorcios);

        /// <summary>
        /// Returns a Dictionary&lt;string, decimal&gt;. Callers index it by key name, and reading a
        /// key the service did not emit through the indexer throws KeyNotFoundException.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Dictionary<string, decimal> SaldoYGastosConsorcio(string schema, int idConsorcio, string idPeriodo);

        /// <summary>
        /// Returns the consorcios_config for one consorcio. GuardarConfiguracionConsorcio and
        /// GuardarLiquidacionExpensas both accept this same type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        consorcios_config CargarConfiguracionConsorcio(string schema, int idConsorcio);

        /// <summary>
        /// Takes the consorcios_config entity with no separate consorcio id, unlike
        /// CargarConfiguracionConsorcio, and answers with a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarConfiguracionConsorcio(string schema, consorcios_config config);

        /// <summary>
        /// Returns a list of strings for an (idConsorcio, idTipo) pair. GuardarTextosConsorcio
        /// writes for the same pair but takes three named strings rather than a list.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<string> CargarTextosConsorcio(string schema, int idConsorcio, int idTipo);

        /// <summary>
        /// encabezado, cuerpo and pie are three adjacent string parameters, so passing them in the
        /// wrong order compiles without error.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarTextosConsorcio(string schema, int idConsorcio, int idTipo, string encabezado, string cuerpo, string pie);

        /// <summary>
        /// Takes ComboItemStr groups and returns ComboItem entries. The input and output item types
        /// differ, so the response is not the input list echoed back.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> GenerarGrupos(string schema, int idConsorcio, IList<ComboItemStr> grupos);

        /// <summary>
        /// Returns a Task on the service side, but on the wire it is a plain request and response.
        /// Its UnidadesListado rows are the type that UnidadesListadoBasico also returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IList<UnidadesListado>> EstadoConsorcio(string schema, int idConsorcio);

        /// <summary>
        /// Takes only two bool flags, with no consorcio or period filter.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> ObtenerConsorciosParaExpensas(string schema, bool mostrarTodos, bool mostrarExpensaGenerada);

        /// <summary>
        /// Takes a whole consorcios entity plus periodoInicial, in contrast to the field-by-field
        /// GuardarConsorcio. The bool? result gives three outcomes, while GuardarConsorcio declares
        /// a string FaultContract for failures.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool? GuardarConsorcioDirecto(string schema, consorcios consorcio, string periodoInicial);
        // E-- consorcios

        // S-- convenios
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        IList<ListaConvenios> ListadoConvenios(string schema, bool mostrarNinguno);

        /// <summary>
        /// This operation, ListadoConvenios above and GuardarConvenio below have no
        /// ReferencePreservingDataContractFormat attribute, unlike most operations in the contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        convenios CargarConvenio(string schema, int id);

        /// <summary>
        /// Returns a convenios after the save rather than a flag. id, idSindicato and
        /// id_administracion are all plain ints, so swapping them in a call compiles.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        convenios GuardarConvenio(string schema, int id, string numero, int idSindicato, bool activo, int id_administracion);

        /// <summary>
        /// From here the convenios section carries ReferencePreservingDataContractFormat again. The
        /// bool? result has three outcomes to handle.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool? EliminarConvenio(string schema, int id);

        /// <summary>
        /// Takes only schema and returns convenios entities, whereas ListadoConvenios returns
        /// ListaConvenios rows and takes a mostrarNinguno flag.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<convenios> CargarConvenios(string schema);

        /// <summary>
        /// Returns ComboItem entries with no flags. ListadoConvenios is the variant that has a
        /// mostrarNinguno switch.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> ConveniosCombo(string schema);
        // E-- convenios

        // S-- health
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string Version();

        /// <summary>
        /// The only operation exposed through WebGet, as an HTTP GET at /health answered in JSON.
        /// It can be probed without a request body, unlike Version above, which uses a WebInvoke
        /// POST.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/health", ResponseFormat = WebMessageFormat.Json)]
        string Health();
        // E-- health

        // S-- listados
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> ConsorciosCombos(string schema, bool mostrarTodos, bool mostrarAdministracion);

        /// <summary>
        /// Adds mostrarInactivos and noBloq to the two flags of ConsorciosCombos. Four adjacent
        /// bools are easy to misorder, and a swap still compiles.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> ComboConsorcios(string schema, bool mostrarTodos, bool mostrarAdministracion, bool mostrarInactivos, bool noBloq);

        /// <summary>
        /// Returns full bancos entities for the schema, whereas BancosCombos returns ComboItemStr
        /// entries.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<bancos> ObtenerBancos(string schema);


        /// <summary>
        /// Returns valores entities, whereas TiposValores in the valores_cheques section returns
        /// ComboItemStr entries for the same schema.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<valores> ObtenerTiposValor(string schema);

        /// <summary>
        /// Has the same signature and element type as ListaCuentasBancarias. Only the operation
        /// name differs between the two.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<bancos_cuentas> ObtenerBancosCuentas(string schema);

        /// <summary>
        /// Takes only a key string, without schema, and returns a string that may be null.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string GetSessionString(string key);

        /// <summary>
        /// Sends funcion as a string and parametros as a Dictionary&lt;string, object&gt;. The
        /// object values must be types the serializer knows, and every result row comes back
        /// untyped.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<IDictionary<string, object>> EjecutarFuncionConResultadoTabla(string schema, string funcion, Dictionary<string, object> parametros);


        // E-- listados

        // S--cuentasisologic
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<cuentas> CuentasCombos(string schema, int idConsorcio, string tipoCuenta, bool mostrarTodas);

        /// <summary>
        /// Returns cuentas_tipo entities filtered only by the mostrarTodas flag.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<cuentas_tipo> CargarCuentasTipo(string schema, bool mostrarTodas);

        /// <summary>
        /// Needs both idCuenta and idConsorcio, in that order. Both are ints, so swapping them
        /// compiles.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool EliminarCuentaConsorcio(string schema, int idCuenta, int idConsorcio);

        /// <summary>
        /// Takes two bool filters after idConsorcio and returns TCuentasConRubro rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TCuentasConRubro> CuentasConRubro(string schema, int idConsorcio, bool mostrarAnuladas, bool mostrarSoloEditadas);

        /// <summary>
        /// Takes idConsorcio before idCuenta, the reverse of the order in EliminarCuentaConsorcio.
        /// Both are ints, so a caller copying one call to write the other can silently swap them.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        cuentas ObtenerCuentaConsorcio(string schema, int idConsorcio, int idCuenta);


        /// <summary>
        /// Returns an int for a cuentas entity. Values the service produces reach the caller
        /// through that int, not through the argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int GuardarCuenta(string schema, cuentas cuenta);
        // E-- cuentasisologic


        // S-- distribucion
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<TDistribucionExpensas> CargarDistribucion(string schema, int idConsorcio, string idPeriodo);
        // E-- distribucion

        // S-- empleados
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        empleados CargarEmpleado(string schema, int idEmpleado);

        /// <summary>
        /// Returns only a bool. It pairs with CargarEmpleado, which returns the same empleados
        /// type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarEmpleado(string schema, empleados empleado);
        // E-- empleados

        // S-- liquida_grupo_periodos
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItemStr> ObtenerPeriodosLinks(string schema, int idConsorcio);

        /// <summary>
        /// Keyed by idConsorcio and a periodo string, and carries a NotaTemporal. It has the same
        /// shape as GuardarNotaPeriodo.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarLinkPeriodo(string schema, int idConsorcio, string periodo, NotaTemporal nota);

        /// <summary>
        /// Returns a single NotaTemporal for the same key shape that GuardarLinkPeriodo writes.
        /// Callers handle a null response.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        NotaTemporal CargarLinkPeriodo(string schema, int idConsorcio, string periodo);

        /// <summary>
        /// Uses the same key as CargarLinkPeriodo but returns a list of NotaTemporal instead of
        /// one.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<NotaTemporal> CargarLinksImpresion(string schema, int idConsorcio, string periodo);
        // E-- liquida_grupo_periodos

        // S--liquida_impresion

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        ConfiguracionDeImpresion CargarEstilosImpresion(string schema, int idAdministracion);

        /// <summary>
        /// Saves a ConfiguracionDeImpresion for one administracion and returns a string that
        /// callers read, not a flag.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string GuardarEstilosImpresion(string schema, int idAdministracion, ConfiguracionDeImpresion configImpresion);

        /// <summary>
        /// Returns the EstilosGrilla for one administracion, which is the type GuardarEstilosGrilla
        /// takes back.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        EstilosGrilla CargarEstilosGrilla(string schema, int idAdministracion);

        /// <summary>
        /// Mirrors the shape of GuardarEstilosImpresion: an administracion id, a style object and a
        /// string result.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string GuardarEstilosGrilla(string schema, int idAdministracion, EstilosGrilla estilosGrilla);
        // E-- liquida_impresion

        // S-- liquidacion
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<formulas> ListadoFormulas(string schema);

        /// <summary>
        /// Returns one formulas by its int id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        formulas CargarFormula(string schema, int id);

        /// <summary>
        /// Takes the formula text and a decimal monto for an id and returns an int.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int GuardarFormula(string schema, int id, string formula, decimal monto);

        /// <summary>
        /// Returns ConceptoConFormula rows for one concept id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ConceptoConFormula> FormulasConConcepto(string schema, int idConcepto);
        // E-- liquidacion


        // S-- liquidacionpt2
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        decimal VerificarFormula(string schema, string formula, int idConcepto);
        
        /// <summary>
        /// Keyed by idConcepto like VerificarFormula, but returns VariableFormula entries instead
        /// of a decimal.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<VariableFormula> VariablesFormulas(string schema, int idConcepto);
        // E-- liquidacionpt2

        // S-- liquidacionpt3

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TLiquidacionDetalle> CalcularValoresEnLiquidacion(string schema, liquidacion liquidacion, IList<TLiquidacionDetalle> detalles);
        // E-- liquidacionpt3

        // S-- liquidacionpt4

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<horarios> CargarHorariosRelacion(string schema, int idRelacion);

        /// <summary>
        /// Has no ReferencePreservingDataContractFormat attribute, unlike CalcularHorasExtra100
        /// just below, although the two share a signature and both return an int.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        int CalcularHorasExtra50(string schema, IList<horarios> horarios);

        /// <summary>
        /// Takes the same IList&lt;horarios&gt; and returns an int, like CalcularHorasExtra50
        /// above.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int CalcularHorasExtra100(string schema, IList<horarios> horarios);

        /// <summary>
        /// Returns a horarios instance. The returned object, not the argument, holds whatever the
        /// service set.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        horarios GuardarHorarioRelacion(string schema, horarios horario);

        /// <summary>
        /// Takes one int id and returns a bool. No relation id is sent with it.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool EliminarHorarioRelacion(string schema, int id);
        // E-- liquidacionpt4

        // S-- liquidacionpt5
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string GuardarInteresesPeriodo(string schema, int idConsorcio, IList<TUnidadesCbtesRecibosIntereses> intereses, string idUnidad = null, bool segundo = false);

        /// <summary>
        /// Takes only idConsorcio, with no period or unit, and returns a bool.
        /// GuardarInteresesPeriodo above is the write that takes the period data.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool RevertirIntereses(string schema, int idConsorcio);
        // E-- liquidacionpt5

        // S-- juicios
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<juicios> CargarJuicios(string schema, int idConsorcio, bool activos, int tipo);

        /// <summary>
        /// Returns an int for a juicios entity. Any value the service assigns reaches the caller
        /// through that int.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int GuardarJuicio(string schema, juicios juicio);

        /// <summary>
        /// Returns a list of juicios for one idJuicio. It is the same entity type that
        /// CargarJuicios lists per consorcio.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<juicios> CargarHistorialJuicio(string schema, int idJuicio);

        // E-- juicios

        // S-- liquidacion y liquidacionpt1
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarLiquidacion(string schema, int idUsuario, TLiquidacion liquidacion, IList<TLiquidacionDetalle> detalles);
        /// <summary>
        /// Takes a single liquidacion entity and returns an int. GuardarLiquidacion instead sends a
        /// TLiquidacion header and a separate TLiquidacionDetalle list and returns a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int GuardarLiquidacionConDetalles(string schema, int idUsuario, liquidacion liqui);
        // E-- liquidacion y liquidacionpt1

        // S-- liquidacionpt2
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItemStr> ObtenerPeriodosLiquidacionDeRelacion(string schema, int idRelacion);

        /// <summary>
        /// soloConceptosActivos is a required flag. The TLiquidacionDetalle rows it returns are the
        /// type that CalcularValoresEnLiquidacion and GuardarLiquidacion exchange.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TLiquidacionDetalle> CargarDetalleLiquidacion(string schema, int idLiquidacion, bool soloConceptosActivos);

        /// <summary>
        /// periodo comes before idRelacion here, the reverse of the order in LiquidacionesCombos
        /// just below.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TLiquidacion> CargarLiquidacionesPeriodo(string schema, string periodo, int idRelacion);
        /// <summary>
        /// The null default for periodo is a C# call-site feature and is not part of the service
        /// metadata. Clients generated from that metadata must pass periodo explicitly.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> LiquidacionesCombos(string schema, int idRelacion, string periodo = null);

        /// <summary>
        /// Returns one liquidacion by id. GuardarLiquidacionConDetalles accepts this same entity
        /// type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        liquidacion CargarLiquidacion(string schema, int idLiquidacion);

        /// <summary>
        /// Keyed by relation and a period string. It returns one liquidacion rather than a list, so
        /// callers handle a null response.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        liquidacion CargarLiquidacionUnicaEnPeriodo(string schema, int idRelacion, string idPeriodo);

        /// <summary>
        /// Filters by a periodo string, idAdministracion and idConsorcio, and returns full
        /// liquidacion entities.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<liquidacion> CargarLiquidacionesCompletasPeriodo(string schema, string periodo, int idAdministracion, int idConsorcio);

        /// <summary>
        /// Returns Tipos.TRelacionLibroAfip rows for an administracion and consorcio pair.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<Tipos.TRelacionLibroAfip> CargarRelacionesAfip(string schema, int idAdministracion, int idConsorcio);

        /// <summary>
        /// Returns bool? for one liquidacion id, which gives callers three outcomes to handle.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool? EliminarLiquidacion(string schema, int idLiquidacion);
        // E-- liquidacionpt2

        // S-- liquidacionpt3
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<liquidacion_detalle> CargarLiquidacionDetalles(string schema, int idLiquidacion);

        /// <summary>
        /// periodo comes before idRelacion, matching the order in CargarLiquidacionesPeriodo.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<Tipos.TLiquidacionListado> CargarListadoLiquidaciones(string schema, string periodo, int idRelacion);

        /// <summary>
        /// Takes liquidacion_detalle entities rather than ids and answers with a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string EliminarLineasDetalleLiquidacion(string schema, IList<liquidacion_detalle> lineas);

        /// <summary>
        /// Sends periodo and periodoHasta as strings plus a soloCbtesGenerados flag.
        /// idAdministracion comes last here, although it comes first in many neighbouring
        /// operations.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<Tipos.TLiquidacionListado> ListadoLiquidaciones(string schema, int idConsorcio, int idProveedor, string periodo, string periodoHasta, bool soloCbtesGenerados, int idAdministracion);

        /// <summary>
        /// Returns a list of string lists. The position of each inner value is not named by any
        /// type, so callers depend on the order the service emits.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<List<string>> GetMinMaxPeriodoLiquidaciones(string schema, int idAdministracion);

        /// <summary>
        /// Takes a List&lt;CopiarLiquidacionDTO&gt; and returns a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string CopiarLiquidaciones(string schema, List<Tipos.Tipos.CopiarLiquidacionDTO> copiarLiquidacionDTOs);

        // E-- liquidacionpt3

        // S-- liquidacionpt4
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        Task<TLiquidacionFinanciera> CargarLiquidacionFinanciera(string schema, int idConsorcio, string idPeriodo, bool impresion = false);

        /// <summary>
        /// Mixes a typed egresos list, untyped ingresos dictionaries and a consorcios_config in one
        /// wrapped request body.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarLiquidacionExpensas(string schema, int idConsorcio, string idPeriodo, IList<TLineaLiquidacionExpensas> egresos, IList<IDictionary<string, object>> ingresos, consorcios_config config);

        /// <summary>
        /// Like CargarLiquidacionFinanciera, has no ReferencePreservingDataContractFormat
        /// attribute. It returns an ICollection of row dictionaries for one idGrupo.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        Task<ICollection<IDictionary<string, object>>> CargarGrupoSeparadoLiquidacionFinanciera(string schema, int idConsorcio, string idPeriodo, int idGrupo);
        /// <summary>
        /// Returns the liquida_grupos entities for a consorcio.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<liquida_grupos> CargarGrupos(string schema, int idConsorcio);

        /// <summary>
        /// Takes one liquida_grupos but returns a list of them, so the caller receives a collection
        /// back rather than the single saved group.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<liquida_grupos> GuardarGrupo(string schema, liquida_grupos grupo);

        /// <summary>
        /// Keyed by a consorcio id and a period string, and returns liquida_grupo_periodos
        /// entities.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<liquida_grupo_periodos> CargarLiquidaGrupoPeriodos(string schema, int idConsorcio, string idPeriodo);
        // E-- liquidacionpt4

        // S-- liquidacionpt5
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<LineaGeneracionExpensas> CalcularExpensasParaGeneracion(string schema, int idConsorcio, string vencimiento, string vencimiento2);

        /// <summary>
        /// Takes LineaGeneracionExpensas rows, the type CalcularExpensasParaGeneracion returns, and
        /// answers with ComboItem entries.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> GenerarComprobantesExpensas(string schema, IList<LineaGeneracionExpensas> expensas, int idUsuario);

        /// <summary>
        /// Needs a consorcio, a concepto and a period together, and returns the same
        /// LineaGeneracionExpensas type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<LineaGeneracionExpensas> ObtenerExpensasGeneradas(string schema, int idConsorcio, int idConcepto, string idPeriodo);

        /// <summary>
        /// Takes a consorcio and a concepto but no period, unlike ObtenerExpensasGeneradas, and
        /// returns an int.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int RevertirExpensas(string schema, int idConsorcio, int idConcepto);



        // E-- liquidacionpt5


        // S-- localidad
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        localidades CargarLocalidad(string schema, int idLocalidad);

        /// <summary>
        /// Takes two int filters, pais and then provincia, and returns TLocalidad rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TLocalidad> LocalidadesListado(string schema, int pais, int provincia);

        /// <summary>
        /// Returns ComboItem entries for one idPais.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> ProvinciasCombo(string schema, int idPais);

        /// <summary>
        /// idProvincia comes before idLocalidad. Both are ints, so a swap compiles, and the int
        /// result is the only value that comes back.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int GuardarLocalidad(string schema, int idProvincia, int idLocalidad, string nombre, string abreviatura);
        // E-- localidad


        // S--movimientoscuentas
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<MovimientoReporte> MovimientosReporte(string schema, int[] idMovimiento);

        /// <summary>
        /// Takes a single idMovimiento, whereas MovimientosReporte above takes an array of ids.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<MovimientoDetalleReporte> MovimientoDtallesReporte(string schema, int idMovimiento);

        /// <summary>
        /// Returns a bool for a consorcio and a period string.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool ConsorcioPuedeRevertirPeriodo(string schema, int idConsorcio, string idPeriodo);
        
        /// <summary>
        /// Takes a decimal monto, one account id and a non-nullable DateTime range, and returns
        /// ProrrateoGastosEdi rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ProrrateoGastosEdi> ProrratearGastosEdis(string schema, decimal monto, int idCuenta, DateTime desde, DateTime hasta);

        /// <summary>
        /// Every filter after schema is nullable; cdBanco is a string and can also be null. A
        /// caller can therefore send any subset, and entreDesde and entreHasta are decimal? bounds.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TMovimientoBancarioSinIdentificar> ListadoMovimientosBancariosSinIdentificar(string schema, bool? soloNoAplicados, DateTime? altaDesde, DateTime? altaHasta, DateTime? aplicadoDesde, DateTime? aplicadoHasta, int? idUsuario, string cdBanco, int? idCuenta, decimal? entreDesde, decimal? entreHasta);

        /// <summary>
        /// Takes movement, user and caja ids and returns a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool PasarALaAdministracion(string schema, int idMovimiento, int idUsuario, int idCaja);

        /// <summary>
        /// Takes the period as a string, whereas SaldoAnteriorCuenta below takes a DateTime for the
        /// same account.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        decimal SaldoAnteriorCuentaPeriodo(string schema, int idCuenta, string idPeriodo);

        /// <summary>
        /// The DateTime variant of SaldoAnteriorCuentaPeriodo. It returns a decimal, which keeps
        /// base-ten cents exact, unlike double.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        decimal SaldoAnteriorCuenta(string schema, int idCuenta, DateTime fecha);

        /// <summary>
        /// valor is a string code, paired with a date and an idCaja.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        decimal SaldoValor(string schema, string valor, DateTime fecha, int idCaja);

        /// <summary>
        /// Returns a string rather than a bool for one movement id, so callers interpret its text.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string PuedeSerAnulado(string schema, int idMovimiento);

        /// <summary>
        /// Takes a non-nullable date range, then an anulados flag, a codigo string and an idCuenta.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TMovimientoEntreCuentas> ObtenerMovimientosEntreCuentas(string schema, DateTime desde, DateTime hasta, bool anulados, string codigo, int idCuenta);


        /// <summary>
        /// tipo, consorcio and subrubro are ints and unidad is a string. The TMovimientoVario rows
        /// it returns are the type that GuardarMovimientosVarios accepts.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TMovimientoVario> ObtenerMovimientosVarios(string schema, int tipo, int consorcio, string unidad, int subrubro, DateTime desde, DateTime hasta);

        /// <summary>
        /// movs travels as a single string rather than an int array. Its inner format is agreed
        /// between caller and service and is not checked by types.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TCajaMovimValoresBancoYCuenta> ObtenerCajaMovimValoresBancoYCuenta(string schema, string movs);

        /// <summary>
        /// Takes only schema and returns TMovimientoBancarioSinIdentificarCobranza rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TMovimientoBancarioSinIdentificarCobranza> CargarMovsNoIdCobranzas(string schema);
        // E-- movimientoscuentas

        // S-- movimientoscuentas_pt2
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int? GuardarMovimientoEntreCuentas(string schema, IList<LineaMovimientoEntreCuentas> salidas, IList<LineaMovimientoEntreCuentas> entradas, int idUsuario);

        /// <summary>
        /// Takes one movement id and the new text, and returns a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool ModificarDescripcionMovimiento(string schema, int idMov, string nuevaDescripcion);
        // E-- movimientoscuentas_pt2

        // S--movimientoscuentas_pt3
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int? SepararYGuardarMovimientosVarios(string schema, int tipo, IList<TMovimientoVario> detalles, IList<LineaPago> lineasPago, int idUsuario, int idCaja);

        /// <summary>
        /// Has the same signature as SepararYGuardarMovimientosVarios above. Only the operation
        /// name tells the two apart on the wire.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int? GuardarMovimientosVarios(string schema, int tipo, IList<TMovimientoVario> detalles, IList<LineaPago> lineasPago, int idUsuario, int idCaja);

        /// <summary>
        /// Takes two movement ids and a user and returns a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string AnularMovimiento(string schema, int idMov1, int idMov2, int idUsuario);
        // E-- movimientoscuentas_pt3
        // S-- movimientosporcuentas
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<Dictionary<string, IList<IDictionary<string, object>>>> CargarReporteMovimientos(string schema, int[] ids, string idvalor);

        /// <summary>
        /// Returns, inside a Task, a list of row dictionaries for a consorcio and a period string.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IList<IDictionary<string, object>>> MovimientosNoIdentificadosPeriodoConsorcio(string schema, int idConsorcio, string idPeriodo);

        /// <summary>
        /// Takes ten filters, with the dates as strings rather than DateTime. idConsorcio comes
        /// last, after idUsuario, and both are Int32, so a swap compiles.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<IDictionary<string, object>> ListadoMovimientosPorConsorcio(string schema, string idPeriodo, string fechaDesde, string fechaHasta, string cdValor, Int32 tipoMov, string paramSort, string origenMov, Int32 idUsuario, Int32 idConsorcio);
        // E-- movimientosporcuentas

        // S-- movimientosporcuentaspt2
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<IDictionary<string, object>> MovimientosPorConsorcioDetallado(string schema, string idPeriodo, string fechaDesde, string fechaHasta, string cdValor, Int32 tipoMov, string paramSort, string origenMov, Int32 idUsuario, Int32 idConsorcio, bool anulados, bool fechaAlt);
        // E-- movimientosporcuentaspt2

        // S-- movimientosporcuentaspt4
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<IDictionary<string, object>> ListadoMovimientosPorCuenta(string schema, string idPeriodo, string idPeriodoHasta, string fechaDesde, string fechaHasta, string cdValor, Int32 tipoMov, string paramSort, string origenMov, Int32 idUsuario, Int32 idCuenta, Int32 idCaja);
        // E-- movimientosporcuentaspt4

        // S-- movimientosporcuentaspt5
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IList<IDictionary<string, object>>> ListadoMovimientosPorCuentaSinAnulados(string schema, string idPeriodo, string idPeriodoHasta, string fechaDesde, string fechaHasta, string cdValor, Int32 tipoMov, string paramSort, string origenMov, Int32 idUsuario, Int32 idCuenta, Int32 idCaja);
        // E-- movimientosporcuentaspt5

        // S-- movimientosporcuentaspt6
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string MinPeriodoCaja(string schema);

        /// <summary>
        /// tipo is a plain int code with no enum on the contract, so any int can be sent.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<movimientos_por_grupo> CargarMovimientosPorGrupo(string schema, int idConsorcio, string idPeriodo, int tipo);
        // E-- movimientosporcuentaspt6
        


        // S-- movimientosporcuentaspt7
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItemStr> ObtenerPeriodosNotas(string schema, int idConsorcio);

        /// <summary>
        /// Has the same shape as GuardarLinkPeriodo: consorcio, period string and a NotaTemporal.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarNotaPeriodo(string schema, int idConsorcio, string periodo, NotaTemporal nota);

        /// <summary>
        /// Returns the single NotaTemporal for the key that GuardarNotaPeriodo writes.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        NotaTemporal CargarNotaPeriodo(string schema, int idConsorcio, string periodo);
        // E-- movimientosporcuentaspt7
        // S--obrassociales
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<obras_sociales> ListadoObrasSociales(string schema, int idAdministracion);

        /// <summary>
        /// Returns one obras_sociales by its int id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        obras_sociales CargarObraSocial(string schema, int id);

        /// <summary>
        /// Returns bool?, which gives three outcomes to handle.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool? EliminarObraSocial(string schema, int id);

        /// <summary>
        /// id_afip is an int?, so null is a valid value that travels distinctly from zero.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int GuardarObraSocial(string schema, int id, string sigla, string nombre, int idAdministracion, bool activa, int? id_afip);

        /// <summary>
        /// Returns ComboItem entries per administracion.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> ObrasSocialesCombo(string schema, int idAdministracion);

        /// <summary>
        /// Takes a list of obras_sociales, unlike GuardarObraSocial, which sends one record's
        /// fields separately.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarObrasSociales(string schema, IList<obras_sociales> obrasSociales);
        // E-- obrassociales
        // S-- ordenespago
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GenerarOrdenPago(string schema, IList<TDetalleComprobanteProveedor> dets, IList<LineaPago> lineasPago, decimal totalValores, bool chbACuenta, Int16 idCaja, int idUsuario, decimal _totalAPagar, Int32 idProveedor);


        /// <summary>
        /// Returns the ordenes_comprobantes rows for one order id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ordenes_comprobantes> OrdenPagoObtenerComprobantes(string schema, int idOrden);

        /// <summary>
        /// Returns the ordenes_valores rows for the same order id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ordenes_valores> OrdenPagoObtenerValores(string schema, int idOrden);

        /// <summary>
        /// Returns the ordenes header for the same id that the two operations above take.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        ordenes ObtenerOrdenPago(string schema, int idOrden);

        /// <summary>
        /// Takes a required DateTime range followed by two bools. idBancoCuenta is a plain int
        /// filter.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TOrdenPago> ObtenerOrdenesPago(string schema, int idProveedor, int idUsuario, int idBancoCuenta, DateTime altaDesde, DateTime altaHasta, bool mostrarAnuladas, bool mostrarPagadas);

        /// <summary>
        /// Sends both viejoEstado and nuevoEstado, so the caller states which estado it expects the
        /// order to be in before the change.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool EstablecerEstadoOrdenPago(string schema, int idOrden, int viejoEstado, int nuevoEstado, int idUsuario);

        /// <summary>
        /// Returns TPagoProveedor rows, the same type that DetallesPagoProveedor returns for a
        /// movement.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TPagoProveedor> DetallesOrdenPago(string schema, int idOrden);

        /// <summary>
        /// Returns ValorConBanco rows, the type that ValoresEnMovimiento also returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ValorConBanco> ValoresEnOrdenPago(string schema, int idOrden);

        /// <summary>
        /// Returns an int for one user id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int ObtenerIdUltimaOrdenPago(string schema, int idUsuario);
        // E-- ordenespago
        // S-- ordenestipo
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        IList<Incidente> ListadoIncidentes(string schema, int idConsorcio, int idResponsable, int idAsigno, short estado, short tipo, int idProveedor, DateTime fechaDesde, DateTime fechaHasta, bool urgencia, string idUnidad, int idAdministracion);

        /// <summary>
        /// Returns a list of Incidente for one (id, linea) pair rather than a single object. Like
        /// the other operations up to MoverIncidente, it has no
        /// ReferencePreservingDataContractFormat attribute.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        IList<Incidente> CargarIncidente(string schema, int id, int linea);

        /// <summary>
        /// Takes the incidente list and an idAdministracion, and returns a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string GuardarIncidente(string schema, IList<Incidente> incidente, int idAdministracion);

        /// <summary>
        /// mostrarTodos comes before idAdministracion.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        IList<ComboItem> TiposCombos(string schema, bool mostrarTodos, int idAdministracion);

        /// <summary>
        /// Has the same signature shape as TiposCombos.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        IList<ComboItem> EstadosCombos(string schema, bool mostrarTodos, int idAdministracion);

        /// <summary>
        /// Takes one Incidente plus the target id, and returns a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string MoverIncidente(string schema, Incidente incidente, int idNuevo, int idAdministracion);

        /// <summary>
        /// Reuses the filters of ListadoIncidentes without urgencia and adds nuevoVencimiento last.
        /// The short estado and tipo limit their values to -32768 to 32767.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string CambiarVencimientoIncidentes(string schema, int idConsorcio, int idResponsable, int idAsigno, short estado, short tipo, int idProveedor, DateTime fechaDesde, DateTime fechaHasta, string idUnidad, int idAdministracion, DateTime nuevoVencimiento);

        /// <summary>
        /// Returns tipo entities per administracion.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<tipo> ListadoTipos(string schema, int idAdministracion);


        /// <summary>
        /// The parameter and its type are both named tipo. The argument is the entity, not a code.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int GuardarTipo(string schema, tipo tipo);

        /// <summary>
        /// Returns an int for one incidente id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int ResponsableIncidente(string schema, int incidente);

        /// <summary>
        /// Returns a CombosIncidentes object inside a Task for one administracion.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<CombosIncidentes> CargarCombosIncidentes(string schema, int idAdministracion);

        /// <summary>
        /// Adds a mostrarEspeciales flag to the inputs of CargarCombosIncidentes, and returns the
        /// same CombosIncidentes type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<CombosIncidentes> CargarCombosIncidentesNuevo(string schema, int idAdministracion, bool mostrarEspeciales);
        // E-- ordenestipo
        // S--periodos
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        periodos ObtenerPeriodoActualConsorcio(string schema, int idConsorcio);

        /// <summary>
        /// Takes the period as a string id and returns one periodos.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        periodos CargarPeriodoConsorcio(string schema, int idConsorcio, string idPeriodo);

        /// <summary>
        /// Looks up the periodos for a consorcio by a DateTime rather than by a period string.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        periodos CargarPeriodoConsorcioPorFecha(string schema, int idConsorcio, DateTime fecha);

        /// <summary>
        /// Takes only schema and returns every periodos the service lists.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<periodos> CargarPeriodos(string schema);
        // E--periodos

        

        // S-- periodos_pt2
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        periodos CerrarPeriodoConsorcio(string schema, int idConsorcio, string idPeriodo, DateTime proximoCorte, int idUsuario);

        /// <summary>
        /// Returns ComboItemStr entries for one consorcio.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItemStr> PeriodosCombos(string schema, int consorcio);

        /// <summary>
        /// Takes an int tipo and a bloquear flag, and answers with the periodos rather than a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        periodos BloquearMovimientosConsorcio(string schema, int idConsorcio, int tipo, bool bloquear);

        /// <summary>
        /// Takes only idConsorcio, with no period, and returns a periodos.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        periodos RevertirCierrePeriodo(string schema, int idConsorcio);

        /// <summary>
        /// Takes only schema, unlike PeriodosCombos, which is scoped to a consorcio.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItemStr> PeriodosGeneralCombos(string schema);
        // E-- periodos_pt2
        // S--periodos_pt3
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<InfoPeriodo> ObtenerInfoPeriodos(string schema, int idConsorcio);

        /// <summary>
        /// Returns the period as a string, which may be null.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string ObtenerUltimoPeriodoCerradoConsorcio(string schema, int idConsorcio);
        // E-- periodos_pt3
        // S-- proveed
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ProveedorListado> ListadoProveedores(string schema, int criterio, string valor, bool incluirInactivos);


        /// <summary>
        /// Returns ComboItem entries filtered only by mostrarTodos.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> ProveedoresCombo(string schema, bool mostrarTodos);

        /// <summary>
        /// Takes only schema and returns InfoProveedorParaPagos rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<InfoProveedorParaPagos> InfoProveedoresParaPagos(string schema);

        /// <summary>
        /// Has the same signature as ProveedoresCombo under a separate operation name.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> ProveedoresComboConceptos(string schema, bool mostrarTodos);

        /// <summary>
        /// Takes one provider and a non-nullable DateTime range, and returns TEstadoCuentaProveedor
        /// rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TEstadoCuentaProveedor> EstadoCuentaProveedor(string schema, int idProveedor, DateTime fechaDesde, DateTime fechaHasta);

        /// <summary>
        /// Returns a decimal for a provider as of fechaDesde. It pairs with EstadoCuentaProveedor's
        /// range start.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        decimal SaldoAnteriorProveedor(string schema, int idProveedor, DateTime fechaDesde);

        /// <summary>
        /// Takes only schema and returns the full proveed entities.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<proveed> ObtenerProveedores(string schema);

        /// <summary>
        /// Returns one proveed by its int id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        proveed CargarProveedor(string schema, int idProveedor);

        /// <summary>
        /// Looks up a proveed by its cuit string instead of by id. Callers handle a null response.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        proveed CargarProveedorPorCuit(string schema, string cuit);

        /// <summary>
        /// Takes a proveed, an empleados and a telefonos list in one wrapped body, and returns an
        /// int.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int GuardarProveedor(string schema, proveed proveedor, empleados empleado, IList<telefonos> telefonos);
        // E-- proveed
        // S-- proveedcbtes
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TPagoProveedor> DetallesPagoProveedor(string schema, int idMovimiento);
        // E-- proveedcbtes
        // S-- proveedcbtespt2
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<sitiva> CargarSituacionesIva(string schema);
        // E-- proveedcbtespt2
        // S-- proveedcbtespt3
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<telefonos> ObtenerTelefonosProveedor(string schema, int idProveedor);
        // E-- proveedcbtespt3
        // S-- proveedcbtespt4
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<proveed> CargarProveedoresQueMuestranDatosEnLiquidacion(string schema, int idConsorcio, string idPeriodo);


        /// <summary>
        /// Keyed like CargarProveedoresQueMuestranDatosEnLiquidacion, by consorcio and period, but
        /// returns liquidacion entities.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<liquidacion> CargarSueldosEnLiquidacion(string schema, int idConsorcio, string idPeriodo);

        /// <summary>
        /// Takes an int provider and a string unit id, and returns tooltip rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TInfoProveedorUnidadTooltipIncidente> CargarDatosProveedorUnidadParaTooltip(string schema, int idProveedor, string idUnidad);

        /// <summary>
        /// Returns, inside a Task, a dictionary of named row lists. Missing keys throw
        /// KeyNotFoundException on indexer access.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IDictionary<string, IList<IDictionary<string, object>>>> CargarProveedorYCombosAbm(string schema, int idProveedor);
        // E-- proveedcbtespt4
        // S--proveedcbtespt5
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        proveed_cbtes GuardarComprobante(string schema, int idProveedor, DateTime emision, DateTime vence, int idUsuario, IList<LineaComprobante> lineas);

        /// <summary>
        /// Takes an int array of liquidacion ids and returns a single int.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int GuardarComprobantesLiquidacion(string schema, int idUsuario, int[] idLiquidaciones);

        /// <summary>
        /// Takes two List&lt;TComprobacionPago&gt;, cbtes and then pagos, of the same type, so
        /// swapping them compiles.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool PuedePagarse(string schema, List<TComprobacionPago> cbtes, List<TComprobacionPago> pagos);

        /// <summary>
        /// Returns a list of proveed_cbtes built from proveed_cbtes_detalle lines. The response
        /// type differs from the input type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<proveed_cbtes> GuardarComprobantesProveedores(string schema, int idProveedor, int idUsuario, IList<proveed_cbtes_detalle> lineas);
        // E--proveedcbtespt5
        // S-- proveedcbtespt6
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int PuedePagarseConValores(string schema, List<TComprobacionPago> cbtes, List<TComprobacionPago> pagos, List<LineaPago> lineasPago);

        /// <summary>
        /// Returns TDetalleComprobanteProveedor rows, the type that PagarComprobante and
        /// GenerarOrdenPago accept.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TDetalleComprobanteProveedor> ObtenerDetallesComprobantesProveedor(string schema, int idProveedor);

        /// <summary>
        /// Takes a composite key of idComprobante and linea, and returns one proveed_cbtes_detalle.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        proveed_cbtes_detalle ObtenerDetalleComprobanteProveedorPorPK(string schema, int idComprobante, int linea);

        /// <summary>
        /// Takes only idComprobante and returns the proveed_cbtes header.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        proveed_cbtes ObtenerComprobanteProveedorPorPK(string schema, int idComprobante);

        /// <summary>
        /// Tuple&lt;int, int&gt; serializes its values as Item1 and Item2 with no names, so callers
        /// rely on their position. idOrden comes after idProveedor, and both are ints.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Tuple<int, int> PagarComprobante(string schema, IList<TDetalleComprobanteProveedor> dets, List<LineaPago> lineasPago, decimal totalValores, bool chbACuenta, Int16 idCaja, int idUsuario, decimal _totalAPagar, Int32 idProveedor, int idOrden);

        /// <summary>
        /// Takes an IList&lt;int&gt; of comprobante ids, where an empty or null list is a legal
        /// body.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TCbtesProveedorParaConsulta> ObtenerComprobantesPorId(string schema, IList<int> idsComprobantes);
        // E-- proveedcbtespt6
        // S-- proveedcbtespt7
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TValorEnCartera> ObtenerValoresEnCartera(string schema);

        /// <summary>
        /// Takes only schema and returns a bool. No data about any particular opago is sent.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarOpago(string schema);
        // E-- proveedcbtespt7
        // S-- proveedcbtespt8
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int ObtenerIdMovimientoUltimoPagoProveedor(string schema, int idProveedor, int idUsuario);

        // E-- proveedcbtespt8
        // S-- proveedcbtespt9
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<LineaComprobante> ObtenerComprobantesAnteriores(string schema, int idProveedor, int idConsorcio, string idUnidad, int idSubrubro);
        // E-- proveedcbtespt9
        // S-- proveedcbtespt10
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<TUnidadesCuentasCbtes> CargarUnidadesCuentas(string schema, int idConsorcio, int idProveedor, string idUnidad, int idCuenta);

        /// <summary>
        /// Takes idCbte, nroLinea and idUsuario as three adjacent ints, so swaps compile, and
        /// returns a bool? with three outcomes.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool? AnularComprobante(string schema, int idCbte, int nroLinea, int idUsuario);

        /// <summary>
        /// Takes only schema and returns named row lists inside a Task.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IDictionary<string, IList<IDictionary<string, object>>>> CargarCombosConsultaComprobantes(string schema);

        /// <summary>
        /// desde and hasta are DateTime? and may be null. soloAcuenta, soloCbtes and saldoCero are
        /// adjacent bools that are easy to misorder.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IList<IDictionary<string, object>>> CargarListadoComprobantesConsulta(string schema, int proveedor, int consorcio, bool anulados, int cuenta, DateTime? desde, DateTime? hasta, bool soloAcuenta, bool soloCbtes, bool saldoCero, string idUnidad);

        /// <summary>
        /// importe is a decimal, which keeps money values exact, and the call returns a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarNotaCreditoProveedor(string schema, int idProveedor, int idConsorcio, int idCuenta, string detalle, decimal importe, int idUsuario);

        /// <summary>
        /// Takes an (id, linea) pair and returns movimientos_por_grupo, the type that
        /// GuardarEdicionComprobantesProveedores accepts.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<movimientos_por_grupo> ObtenerGruposComprobante(string schema, int id, int linea);


        /// <summary>
        /// Takes the edited cbtes and grupos as two lists in one body, and returns a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarEdicionComprobantesProveedores(string schema, IList<proveed_cbtes_detalle> cbtes, IList<movimientos_por_grupo> grupos);

        /// <summary>
        /// Returns a list of proveed_cbtes_detalle rather than a flag, so the caller reads the
        /// per-line outcome from the response.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<proveed_cbtes_detalle> AnularComprobantesProveedores(string schema, IList<proveed_cbtes_detalle> cbtes, int idUsuario);

        /// <summary>
        /// Takes tipo, id and linea as three ints, and returns TMovimientoVario rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TMovimientoVario> ObtenerMovimientosComprobanteProveedor(string schema, int tipo, int id, int linea);


        /// <summary>
        /// Uses the same nullable date range as CargarListadoComprobantesConsulta but without the
        /// cuenta, soloCbtes, saldoCero and unit filters.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IList<IDictionary<string, object>>> CargarListadoPagosConsulta(string schema, int proveedor, int consorcio, bool anulados, DateTime? desde, DateTime? hasta, bool soloAcuenta);

        /// <summary>
        /// Keyed by idOpago, whereas AnularPagoConIdMovimiento below takes a movement id instead.
        /// Both return a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string AnularPago(string schema, int idOpago, int idUsuario);


        /// <summary>
        /// The variant of AnularPago keyed by movement id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string AnularPagoConIdMovimiento(string schema, int idMovimiento, int idUsuario);
        // E-- proveedcbtespt10
        // S--redondeosunidades
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<LineaRedondeo> CargarRedondeoUnidades(string schema, int idConsorcio, string idUnidad, int idTipo);

        /// <summary>
        /// usuario is a string here, whereas RevertirRedondeo takes an int idUsuario. vencimiento
        /// is a DateTime? that may be null.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarRedondeoUnidades(string schema, int idConsorcio, int idConcepto, DateTime? vencimiento, string usuario, IList<LineaRedondeo> listado);

        /// <summary>
        /// Takes an int tipo and a string usuario, and returns a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool RedondeoAutomatico(string schema, int idConsorcio, int tipo, string usuario);

        /// <summary>
        /// Takes an int idUsuario, unlike the string usuario used by the two operations above.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool RevertirRedondeo(string schema, int idConsorcio, int idUsuario);
        // E-- redondeosunidades
        // S-- relacionespt1
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TRelacionListado> ListadoRelaciones(string schema, int idAdministracion);


        /// <summary>
        /// Takes a triple key of administracion, consorcio and provider, and returns one
        /// relaciones.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        relaciones CargarRelacion(string schema, int idAdministracion, int idConsorcio, int idProveedor);

        /// <summary>
        /// Returns one relaciones by its own id instead of the triple key.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        relaciones CargarRelacionPorId(string schema, int id);

        /// <summary>
        /// Takes an int array of ids and returns relaciones entities.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<relaciones> ListaRelacionesPorId(string schema, int[] ids);
        // E-- relacionespt1
        // S-- relacionespt2
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string GuardarRelacion(string schema, relaciones relacionOriginal, relaciones relacionNueva);
        
        /// <summary>
        /// idConsorcio and idProveedor are int? values, so either may be sent as null rather than
        /// as a sentinel number.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItemStr> RelacionesCombo(string schema, int idAdministracion, int? idConsorcio, int? idProveedor);

        /// <summary>
        /// Returns ComboItem entries, whereas RelacionesCombo returns ComboItemStr entries.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> RelacionesActivasCombo(string schema, int idAdministracion);

        // E-- relacionespt2
        // S--reportefinanciero
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ReporteFinanciero> ReporteFinanciero(string schema, int idAdministracion);
        // E-- reportefinanciero

        // S-- reportefinancieropt1

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TReporteCuentasContables> ReporteCuentasContables(string schema, string periodo, DateTime? desde, DateTime? hasta, string cdValor, Int32 tipoMov, string paramSort, string origenMov, Int32 usuario, Int32 consorcio, Int32 cuenta, Int32 categoria);

        /// <summary>
        /// Returns one TBalancePatrimonialConsorcio for a consorcio and a period string.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        TBalancePatrimonialConsorcio BalancePatrimonialConsorcio(string schema, int idConsorcio, string idPeriodo);

        /// <summary>
        /// Takes no period, unlike the three TNombreSaldo operations below.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TNombreSaldo> SaldosCuentasPropiasConsorcio(string schema, int idConsorcio);

        /// <summary>
        /// Takes a consorcio and a period, and returns TNombreSaldo rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TNombreSaldo> SaldosCuentasActivoConsorcio(string schema, int idConsorcio, string idPeriodo);

        /// <summary>
        /// Has the same signature and return type as SaldosCuentasActivoConsorcio.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TNombreSaldo> SaldosCuentasPasivoConsorcio(string schema, int idConsorcio, string idPeriodo);

        /// <summary>
        /// Has the same signature and return type again, under its own operation name.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TNombreSaldo> SaldosCuentasPositivoConsorcio(string schema, int idConsorcio, string idPeriodo);

        // E-- reportefinancieropt1
        // S-- reportefinancieropt2
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TReporteCuentasContables> MovimientosActivosPasivosPeriodo(string schema, string periodo, Int32 consorcio, Int32 categoria);

        /// <summary>
        /// periodo is a string and desde is a DateTime? that may be null. It returns a decimal.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        decimal SaldoAnteriorCuentaContable(string schema, string periodo, DateTime? desde, Int32 consorcio, Int32 cuenta, Int32 categoria);

        // E-- reportefinancieropt2
        // S-- reporteresumenconsorcio
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TSelectEgresosPeriodo> CargarReporteConsorcio(string schema, int idConsorcio, string idPeriodo);
        // E-- reporteresumenconsorcio
        // S-- reporteresumenconsorciopt2

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        ModeloDatos.Tipos.TResumenEgresosConSaldo CargarResumenLiquidaciones(string schema, int idConsorcio, string idPeriodoDesde, string idPeriodoHasta);
        // E-- reporteresumenconsorciopt2
        // S-- reporteresumenconsorciopt4
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ModeloDatos.Tipos.LineaGastos> CargarGastosConsorcio(string schema, int idConsorcio, string idPeriodo);

        // E-- reporteresumenconsorciopt4
        // S-- reporteresumenconsorciopt5
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ModeloDatos.TRepRecibosPreimpresos> CargarRecibosPreimpresos(string schema, int idConsorcio, string idPeriodo);

        // E-- reporteresumenconsorciopt5
        // S-- reportesbalanceconsorcio
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ModeloDatos.TBalanceConsorcio> CargarBalanceConsorcio(string schema, int idConsorcio, string idPeriodo);
        // E-- reportesbalanceconsorcio

        // S-- roles
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<string> RolesForUser(string username);

        /// <summary>
        /// Takes no schema argument, like RolesForUser above, and returns a bool for a username and
        /// rolename pair.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool IsUserInRole(string username, string rolename);
        // E-- roles
        // S-- rubros
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        liquida_rubros CargarRubro(string schema, int id);

        /// <summary>
        /// Returns the liquida_rubros entities for one consorcio.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<liquida_rubros> ListadoRubros(string schema, int idConsorcio);

        /// <summary>
        /// Returns int? rather than int, so null is a possible response distinct from any id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int? GuardarRubro(string schema, liquida_rubros rubro);

    

        /// <summary>
        /// Takes a list of liquida_rubros and returns bool?, which gives three outcomes.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool? GuardarRubros(string schema, IList<liquida_rubros> rubros);
        
        // E-- rubros
        // S-- saldosgrupos
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<saldos_grupos> CargarSaldosGrupos(string schema, int idConsorcio, string idPeriodo);
        // E-- saldosgrupos
        // S-- saldosgrupospt2
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IList<LineaRedondeo>> CargarSaldosGruposParaAjuste(string schema, int idConsorcio);

        /// <summary>
        /// Combines LineaRedondeo saldos, the type CargarSaldosGruposParaAjuste returns, with
        /// LineaMovimientoEntreCuentas lines, the type GuardarMovimientoEntreCuentas takes.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarAjusteSaldosGrupos(string schema, int idConsorcio, IList<LineaRedondeo> saldos, IList<LineaMovimientoEntreCuentas> cuentas, int idCaja, int idUsuario);

        // E-- saldosgrupospt2
        // S--seguros
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<seguros> CargarSegurosConsorcio(string schema, int idConsorcio, int tipo, bool vigente);

        /// <summary>
        /// Takes the period as a string, whereas CargarSegurosConsorcio filters by tipo and
        /// vigente.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<seguros> CargarSegurosPeriodo(string schema, int idConsorcio, string periodo);

        /// <summary>
        /// Returns an int for a seguros entity.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int GuardarSeguro(string schema, seguros seg);
        // E-- seguros
        // S-- sindicatos
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> SindicatosCombos(string schema);

        /// <summary>
        /// Takes a mostrarNinguno flag and returns sindicatos entities.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<sindicatos> ListadoSindicatos(string schema, bool mostrarNinguno);


        /// <summary>
        /// Returns one sindicatos by its int id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        sindicatos CargarSindicato(string schema, int idSindicato);


        /// <summary>
        /// Returns bool?, which gives three outcomes.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool? EliminarSindicato(string schema, int idSindicato);

        /// <summary>
        /// Takes fields one by one and returns an int, whereas GuardarSindicatoOriginal takes the
        /// entity.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int GuardarSindicato(string schema, int idSindicato, string sigla, string nombre, bool activo, int id_administracion);

        /// <summary>
        /// Takes a sindicatos entity and returns a string, unlike the int result of
        /// GuardarSindicato.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string GuardarSindicatoOriginal(string schema, sindicatos sindicato);


        // S-- test
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string Test(string schema);

        // E-- test
        // S-- unidades

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        TEncabezadoReciboSueldo EncabezadoReciboSueldo(string schema, int idAdministracion, int idProveedor, int idConsorcio, string idPeriodo);

        /// <summary>
        /// Returns UnidadesListado rows, the same type that EstadoConsorcio returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<UnidadesListado> UnidadesListadoBasico(string schema, int idConsorcio, bool mostrarTodas);

        /// <summary>
        /// The false default for mostrarImpresion applies only at C# call sites. Clients generated
        /// from metadata must pass it.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItemStr> ComboUnidades(string schema, int idConsorcio, bool mostrarTodas, bool mostrarNinguna, bool mostrarImpresion = false);

        /// <summary>
        /// periodo, desde and hasta are strings rather than dates. mostrarAnulados and saldoCero
        /// are adjacent bools.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TResumenCuentaUnidades> UnidadesResumenCuenta(string schema, int idConsorcio, bool mostrarAnulados, bool saldoCero, string periodo, string idUnidad, string concepto, string desde, string hasta);

        /// <summary>
        /// Keyed by the string idUnidad alone, with no consorcio id, and a non-nullable date range.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TEstadoCuentaUnidad> EstadoCuentaUnidad(string schema, string idUnidad, DateTime fechaDesde, DateTime fechaHasta);

        /// <summary>
        /// Returns a decimal for a unit as of fechaDesde, matching the start of
        /// EstadoCuentaUnidad's range.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        decimal SaldoAnteriorUnidad(string schema, string idUnidad, DateTime fechaDesde);

        /// <summary>
        /// Returns one unidades for a string unit id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        unidades CargarUnidad(string schema, string idUnidad);

        /// <summary>
        /// Returns a string for a unit id, which may be null.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        string NombreUnidad(string schema, string idUnidad);

        /// <summary>
        /// Takes an int array of receipt ids and returns TReciboUnidad rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TReciboUnidad> RecibosUnidadReporte(string schema, int[] recibos);

        /// <summary>
        /// Returns a bool for one movement id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool EsCobranzaMultiple(string schema, int movimiento);

        /// <summary>
        /// periodosDeuda is an int and minimoDeuda is a decimal. It returns TMoroso rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TMoroso> ListadoMorosos(string schema, int idConsorcio, string idUnidad, int periodosDeuda, decimal minimoDeuda);

        /// <summary>
        /// Returns TUnidadesCbtesRecibosIntereses rows, the list type that GuardarInteresesPeriodo
        /// takes, with the same segundo flag.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TUnidadesCbtesRecibosIntereses> CargarUnidadesCbtesRecibosIntereses(string schema, int idConsorcio, string idPeriodo, bool segundo);

        /// <summary>
        /// Returns a bool for a consorcio.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool PuedeAgregarUnidad(string schema, int idConsorcio);

        /// <summary>
        /// Returns an int for a consorcio, with the sinPorterias flag applied.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int CantidadUnidades(string schema, int idConsorcio, bool sinPorterias);
        // E-- unidades
        // S-- unidadespt2
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarUnidad(string schema, unidades unidad);
        // E-- unidadespt2
        // S-- unidadespt3
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GenerarUnidades(string schema, int idConsorcio, int cantidad, string excluir);
        // E-- unidadespt3
        // S-- unidadespt4
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<unidades> ObtenerUnidadesParaListado(string schema, int idConsorcio, bool consejo, bool expensas, bool notificaciones);
        
        /// <summary>
        /// Takes a decimal monto and a detalle string for one comprobante, and returns a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool ModificarComprobanteUnidad(string schema, int idComprobante, decimal monto, string detalle);

        /// <summary>
        /// Returns an int rather than a bool for one string unit id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int EliminarUnidad(string schema, string idUnidad);
        
        /// <summary>
        /// Takes unidades entities and returns ComboItem entries.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> GenerarUnidadesManual(string schema, IList<unidades> unis);
        // E-- unidadespt4
        // S-- unidadespt5
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        ICollection<Tipos.Tipos.LineaSaldoPeriodoDTO> ComposicionSaldoPeriodo(string schema, string idUnidad, string idPeriodo, bool esInteres);

        /// <summary>
        /// Takes a list of unidades_cbtes and returns a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarMovimientoMasivoUnidad(string schema, IList<unidades_cbtes> items);
        // E-- unidadespt5

        // S-- unidadespt6

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IList<IDictionary<string, object>>> CargarAvisosRecibosUnidad(string schema, int idConsorcio, string idPeriodo, bool incluirSaldoCero);
        // E-- unidadespt6

        // S-- unidadespt7

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<Dictionary<string, List<IDictionary<string, object>>>> CargarCombosIngresoComprobantesUnidad(string schema, int idConsorcio);
        // E-- unidadespt7

        // S-- unidadespt8
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool? GuardarComprobantesUnidad(string schema, IList<LineaComprobante> comprobantes, int idUsuario);
        // E-- unidadespt8

        // S-- unidadespt9

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IList<IDictionary<string, object>>> CargarRecibosUnidad(string schema, int[] ids);
        // E-- unidadespt9

        // S-- unidadespt10
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int? AnularComprobanteUnidad(string schema, int idComprobante, int idUsuario);
        // E-- unidadespt10
        // S-- unidadespt11
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IList<IDictionary<string, object>>> CargarRecibosCobranzaUnidadPeriodo(string schema, int idConsorcio, string idPeriodo);

        /// <summary>
        /// Returns untyped rows synchronously, whereas the neighbouring receipt loaders return a
        /// Task. The non-nullable DateTime range must always be sent.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<IDictionary<string, object>> CargarReporteRecibosUnidad(string schema, int idConsorcio, string idUnidad, DateTime desde, DateTime hasta, bool mostrarAnulados);
        // E-- unidadespt11
        // S-- usuarios
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        usuarios IniciarSesion(string nombre, string clave);


        /// <summary>
        /// Returns a list of usuarios_caja for one user, whereas UsuarioCaja returns a single
        /// Int16.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<usuarios_caja> EstablecerCaja(string schema, int idUsuario);

        /// <summary>
        /// Takes Int32 idConsorcio before idAdministracion, and returns UsuarioConPass entries.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<UsuarioConPass> GenerarUsuariosAcceso(string schema, Int32 idConsorcio, Int32 idAdministracion);


        /// <summary>
        /// Takes only idConsorcio and returns untyped rows inside a Task.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IList<IDictionary<string, object>>> GenerarUsuariosAccesoAdministracion(string schema, Int32 idConsorcio);


        /// <summary>
        /// Takes rows in the same IList&lt;IDictionary&lt;string, object&gt;&gt; shape that
        /// GenerarUsuariosAccesoAdministracion returns, and answers with a single dictionary.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IDictionary<string, object> GuardarUsuariosAccesoAdministracion(string schema, IList<IDictionary<string, object>> usuarios, Int32 idUsuarioAlta);

        /// <summary>
        /// Returns ComboItem entries, whereas UsuariosCombosCdUsuario returns ComboItemStr entries
        /// for the same inputs.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> UsuariosCombos(string schema, Int32 idAdministracion, bool mostrarTodos);

        /// <summary>
        /// Takes the same inputs as UsuariosCombos but returns the ComboItemStr type.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItemStr> UsuariosCombosCdUsuario(string schema, Int32 idAdministracion, bool mostrarTodos);

        /// <summary>
        /// Nineteen parameters, including an Int16 idCaja and nivel limited to -32768 to 32767.
        /// Long runs of adjacent strings compile even when misordered.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool AgregarUsuario(string schema, Int16 idCaja, string codigo, string nombre, string pass, bool anulado, Int32 usuarioAlta, Int16 nivel, Int32 idAdministracion,
            Int32 idConsorcio, Int32 idProveedor, string idUnidad, string email, string cuit, string matricula, string direccion,
            string dni, string cpostal, Int32 idLocalidad);


        /// <summary>
        /// fechaBloqueo is a DateTime? that may be null. idConsorcio sits after idLocalidad, and
        /// both are ints, so a swap compiles.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarUsuario(string schema, Int32 idUsuario, Int16 idCaja, string codigo, string nombre, string pass, bool anulado, Int16 nivel,
            string email, string cuit, string matricula, string direccion, string dni, string cpostal, Int32 idLocalidad, int idConsorcio,
            DateTime? fechaBloqueo, string altura, string departamento, Int32 idCamara, string nombreCamara, string telefono);


        /// <summary>
        /// Takes a list of usuarios entities and returns a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarUsuarios(string schema, IList<usuarios> usuarios);


        /// <summary>
        /// Returns one usuarios inside a Task.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<usuarios> CargarUsuarioPorId(string schema, int id);

        /// <summary>
        /// Returns an Int16 for one user.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Int16 UsuarioCaja(string schema, int idUsuario);

        /// <summary>
        /// Takes a mostrarNinguno flag and returns ComboItem entries.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> ObtenerAdministradoresCombo(string schema, int idAdministracion, bool mostrarNinguno);
        
        /// <summary>
        /// Extends the parameters of AgregarUsuario with altura, departamento, idCamara,
        /// nombreCamara and telefono. KeyValuePair&lt;bool, string&gt; returns a flag and a text
        /// together.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        KeyValuePair<bool, string> AgregarUsuarioNuevo(string schema, Int16 idCaja, string codigo, string nombre, string pass, bool anulado, Int32 usuarioAlta,
            Int16 nivel, Int32 idAdministracion, Int32 idConsorcio, Int32 idProveedor, string idUnidad, string email, string cuit,
            string matricula, string direccion, string dni, string cpostal, Int32 idLocalidad, string altura, string departamento, Int32 idCamara,
            string nombreCamara, string telefono);

        
        /// <summary>
        /// Takes no schema argument, only two ints, and returns a usuarios.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        usuarios EstablecerAdministracionDesarrollador(int idUsuario, int idAdministracion);


        /// <summary>
        /// Takes a usuarios entity without schema and returns a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarUsuarioDirecto(usuarios usuario);


        /// <summary>
        /// Takes a name string without schema and returns an Int32.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Int32 ObtenerAppID(string appName);

        /// <summary>
        /// Takes no schema argument, unlike CargarUsuarioPorNombreSchema just below.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<usuarios> CargarUsuarioPorNombre(string nombre);
        
        /// <summary>
        /// The schema-scoped variant of CargarUsuarioPorNombre.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<usuarios> CargarUsuarioPorNombreSchema(string schema, string nombre);

        /// <summary>
        /// passViejo and passNuevo are adjacent strings, so a call that swaps them compiles.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool CambiarPassUsuario(Int32 idUsuario, string nombre, string passViejo, string passNuevo);

        /// <summary>
        /// Takes only an Int32 user id, without schema, and returns a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        bool GuardarUltimaActividadUsuario(Int32 idUsuario);

        /// <summary>
        /// Takes an int tipo and an idConsorcio, and returns TUsuarioListado rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TUsuarioListado> ListadoUsuarios(string schema, int tipo, int idConsorcio);


        /// <summary>
        /// Returns a bool inside a Task for one user id.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<bool> EliminarUsuario(string schema, int id);

        /// <summary>
        /// Returns an IEnumerable inside a Task. On the wire this is an ordinary collection,
        /// whatever the service enumerates.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<IEnumerable<AsociacionUsuarioUnidadDTO>> ObtenerUsuariosAsociadosUnidad(string schema, Int32 idAdministracion, string idUnidad);


        /// <summary>
        /// Takes only an int without schema, and returns a List&lt;UsuarioConectado&gt; inside a
        /// Task.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<List<Tipos.Tipos.UsuarioConectado>> UsuariosConectados(int idSolicita);


        /// <summary>
        /// Takes only an int user id, without schema, and returns a Task.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Task<usuarios> CargarUsuarioSinAsociacionesPorId(int idUsuario);

        // E-- usuarios

        // S--valores_cheques
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ValorConBanco> ListadoValores(string schema, bool soloEnCartera, DateTime? altaDesde, DateTime? altahasta, DateTime? emisionDesde, DateTime? emisionHasta, DateTime? venceDesde, DateTime? venceHasta, string cdUsuario, string titular, string cdBanco, decimal? entreDesde, decimal? entreHasta, int? numeroDesde, int? numeroHasta);

        /// <summary>
        /// Takes a single movement id, whereas ValoresEnRecibosMultiples below takes an array.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ValorConBanco> ValoresEnMovimiento(string schema, int idMovimiento);

        /// <summary>
        /// Takes an int array of receipt ids and returns ValorConBanco rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ValorConBanco> ValoresEnRecibosMultiples(string schema, int[] idRecibos);

        /// <summary>
        /// Returns ComboItemStr entries, whereas ObtenerTiposValor returns valores entities.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItemStr> TiposValores(string schema);
        // E-- valores_cheques
        // S-- valores_data
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        caja_valores CargarValor(string schema, string idValor);

        /// <summary>
        /// Takes an int idCheque, whereas CargarValor takes a string idValor. Both return
        /// caja_valores.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        caja_valores CargarValorPorId(string schema, int idCheque);

        // E-- valores_data
        // S-- variables
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<variables> Cargarvariables(string schema);

        /// <summary>
        /// Takes an Int32 idAdministracion and returns ConceptoVariable rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ConceptoVariable> ObtenerConceptosVariables(string schema, Int32 idAdministracion);

        /// <summary>
        /// Returns a double, a binary floating type, so decimal-looking results can carry rounding.
        /// For example, 0.1 + 0.2 yields 0.30000000000000004.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        double CalcularValorVariable(string schema, Int32 idRelacion, Int32 idLiquidacion, Int32 idConcepto, string def);

        /// <summary>
        /// Has the same parameter types as CalcularValorVariable, since Int32 and int are the same
        /// type, under a separate operation name.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        double CalcularValorVariableEscalar(string schema, int idRelacion, int idLiquidacion, int idConcepto, string def);

        /// <summary>
        /// Takes the same inputs again and returns a DateTime instead of a double.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        DateTime CalcularValorVariableDateTime(string schema, int idRelacion, int idLiquidacion, int idConcepto, string def);
        // E-- variables

        #region claseliquidacion

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItemValoresCuentas> ValoresCombo(string schema, bool mostrarTodos, bool mostrarValores);


        /// <summary>
        /// Returns ComboItemStr entries for banks, filtered by mostrarTodos.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItemStr> BancosCombos(string schema, bool mostrarTodos);
                
        /// <summary>
        /// Takes only schema and returns TotalesUnidadesBanco rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TotalesUnidadesBanco> TotalesUnidadesParaBanco(string schema);

        /// <summary>
        /// Takes an int array of ids and returns untyped row dictionaries.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<System.Collections.Generic.IDictionary<string, object>> TotalesUnidadesPmE(string schema, int[] ids);


        /// <summary>
        /// Takes only schema and returns ComboItem entries.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> LocalidadesCombos(string schema);
        

        /// <summary>
        /// Returns ComboItemValoresCuentas for one consorcio, the same item type as ValoresCombo.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItemValoresCuentas> ValoresComboPropietario(string schema, int idConsorcio);


        /// <summary>
        /// Takes only schema and returns ComboItem entries.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<ComboItem> TipoTelefonos(string schema);

//S-- vars
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        int LargoIdUnidad(string schema, int idConsorcio);

        /// <summary>
        /// Takes a user and an administracion id, and returns Vencimiento rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<Vencimiento> ListadoVencimientos(string schema, int idUsuario, int idAdministracion);

        /// <summary>
        /// Takes only schema and returns TVencimientoCheque rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TVencimientoCheque> ObtenerChequesParaEscritorio(String schema);

        /// <summary>
        /// Takes only schema and returns TVencimientoComprobante rows.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IList<TVencimientoComprobante> ObtenerComprobantesParaEscritorio(String schema);

        // E-variables
        // S-- reclamos

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        IEnumerable<Reclamo> ListadoReclamos(String schema, Int32 idConsorcio, string idUnidad, Boolean mostrarResueltos, DateTime desde);

        /// <summary>
        /// Keyed by a Guid rather than an int, unlike nearly every other loader in this contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Reclamo CargarReclamo(string schema, Guid id);

        /// <summary>
        /// Returns the whole Reclamo after adding the RespuestaReclamo, so the caller reads the
        /// updated state from the response.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Reclamo AgregarRespuesta(string schema, Guid id, RespuestaReclamo respuesta);

        /// <summary>
        /// estado is an enum. Under data contract serialization, a value that is not a defined
        /// member of EstadoReclamo fails to serialize rather than passing through.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Reclamo CambiarEstadoReclamo(string schema, Guid id, Tipos.Tipos.EstadoReclamo estado);

        /// <summary>
        /// Takes the reclamo Guid and returns the Reclamo.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Reclamo MarcarRespuestasLeidas(string schema, Guid id);

        /// <summary>
        /// Takes only schema and returns an Int32.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        [ReferencePreservingDataContractFormat]
        Int32 ReclamosNuevosPendientes(string schema);

    }

    #endregion
}
