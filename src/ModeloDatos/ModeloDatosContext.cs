/*
 * Declares the context's entity sets, one DbSet property per mapped type, which EF6 fills in when
 * the context is built. The other half of the partial class finds these properties by reflection,
 * keeping any property whose type is a DbSet<>. Its constructor reads each set and maps the set
 * object back to its context, so DeConjunto can go from a set to the context that owns it. Every
 * set queries the schema chosen at construction, through the connection's search path. Each table
 * is named after its entity class, because pluralizing is turned off.
 */
using System.Linq;
using System.Data.Entity;

namespace ModeloDatos
{
    public partial class ModeloDatosContext : DbContext
    {
        /// <summary>
        /// Each public DbSet property here, down to TSelectEgresosPeriodos, is picked up by the
        /// reflection list in the other half of the class and registered in contextos. Removing or
        /// retyping one changes what DeConjunto can resolve.
        /// </summary>
        public virtual DbSet<administraciones> administraciones { get; set; }
        public virtual DbSet<anulaciones> anulaciones { get; set; }
        public virtual DbSet<archivos> archivos { get; set; }
        public virtual DbSet<archivos_cobranzas> archivos_cobranzas { get; set; }
        public virtual DbSet<bancos> bancos { get; set; }
        public virtual DbSet<bancos_cuentas> bancos_cuentas { get; set; }
        public virtual DbSet<boca_cobranza> boca_cobranza { get; set; }
        public virtual DbSet<caja_movim_valores> caja_movim_valores { get; set; }
        public virtual DbSet<caja_movimientos> caja_movimientos { get; set; }
        public virtual DbSet<caja_valores> caja_valores { get; set; }
        public virtual DbSet<cajas> cajas { get; set; }
        public virtual DbSet<categoria> categoria { get; set; }
        /// <summary>
        /// Each conceptos_salariales row materialized through this context gets its Esquema set by
        /// the ObjectMaterialized handler, so a concepto keeps the schema it was read from after
        /// the context is disposed.
        /// </summary>
        public virtual DbSet<conceptos_salariales> conceptos_salariales { get; set; }
        /// <summary>
        /// CargarSubrubrosConsorcio filters this set by idconsorcio and anulado != true, which
        /// keeps rows whose anulado is null, then orders them by codigo.
        /// </summary>
        public virtual DbSet<conceptosfacturacion> conceptosfacturacion { get; set; }
        public virtual DbSet<conciliaciones> conciliaciones { get; set; }
        public virtual DbSet<configuracion_escritorio> configuracion_escritorio { get; set; }
        public virtual DbSet<consorcios> consorcios { get; set; }
        public virtual DbSet<consorcios_config> consorcios_config { get; set; }
        public virtual DbSet<consorcios_textos> consorcios_textos { get; set; }
        public virtual DbSet<convenios> convenios { get; set; }
        public virtual DbSet<cuentas> cuentas { get; set; }
        public virtual DbSet<cuentas_tipo> cuentas_tipo { get; set; }
        public virtual DbSet<empleados> empleados { get; set; }
        public virtual DbSet<enlaces_periodo> enlaces_periodo { get; set; }
        public virtual DbSet<escalas_salariales> escalas_salariales { get; set; }
        public virtual DbSet<estado> estado { get; set; }
        public virtual DbSet<estilos_grillas> estilos_grillas { get; set; }
        public virtual DbSet<estilos_impresion> estilos_impresion { get; set; }
        public virtual DbSet<factura_cheques> factura_cheques { get; set; }
        public virtual DbSet<formulas> formulas { get; set; }
        public virtual DbSet<horarios> horarios { get; set; }
        public virtual DbSet<incidente> incidente { get; set; }
        public virtual DbSet<incidente_detalle> incidente_detalle { get; set; }
        public virtual DbSet<intereses> intereses { get; set; }
        public virtual DbSet<juicios> juicios { get; set; }
        public virtual DbSet<liquida_grupo_periodos> liquida_grupo_periodos { get; set; }
        public virtual DbSet<liquida_grupo_unidades> liquida_grupo_unidades { get; set; }
        public virtual DbSet<liquida_grupos> liquida_grupos { get; set; }
        public virtual DbSet<liquida_rubros> liquida_rubros { get; set; }
        public virtual DbSet<liquidacion> liquidacion { get; set; }
        public virtual DbSet<liquidacion_detalle> liquidacion_detalle { get; set; }
        public virtual DbSet<localidades> localidades { get; set; }
        public virtual DbSet<movimientos> movimientos { get; set; }
        public virtual DbSet<movimientos_detalle> movimientos_detalle { get; set; }
        public virtual DbSet<movimientos_por_grupo> movimientos_por_grupo { get; set; }
        public virtual DbSet<notas_periodo> notas_periodo { get; set; }
        public virtual DbSet<obras_sociales> obras_sociales { get; set; }
        public virtual DbSet<ordenes> ordenes { get; set; }
        public virtual DbSet<ordenes_comprobantes> ordenes_comprobantes { get; set; }
        public virtual DbSet<ordenes_valores> ordenes_valores { get; set; }
        public virtual DbSet<origenes> origenes { get; set; }
        public virtual DbSet<periodos> periodos { get; set; }
        public virtual DbSet<personas> personas { get; set; }
        public virtual DbSet<proveed> proveed { get; set; }
        public virtual DbSet<proveed_cbtes> proveed_cbtes { get; set; }
        public virtual DbSet<proveed_cbtes_detalle> proveed_cbtes_detalle { get; set; }
        public virtual DbSet<proveed_opago> proveed_opago { get; set; }
        public virtual DbSet<proveed_opago_detalles> proveed_opago_detalles { get; set; }
        public virtual DbSet<provincias> provincias { get; set; }
        public virtual DbSet<recibos> recibos { get; set; }
        public virtual DbSet<relaciones> relaciones { get; set; }
        public virtual DbSet<reporte_cobranzas> reporte_cobranzas { get; set; }
        public virtual DbSet<saldo_a_pagar_mensual> saldo_a_pagar_mensual { get; set; }
        public virtual DbSet<saldos_grupos> saldos_grupos { get; set; }
        public virtual DbSet<seguros> seguros { get; set; }
        public virtual DbSet<sindicatos> sindicatos { get; set; }
        public virtual DbSet<telefonos> telefonos { get; set; }
        public virtual DbSet<tgasto_proveedor_relations> tgasto_proveedor_relations { get; set; }
        public virtual DbSet<tipo> tipo { get; set; }
        public virtual DbSet<tipotelefonos> tipotelefonos { get; set; }
        /// <summary>
        /// UnidadesCombos reads this set for one CD_CONSORCIO, ordered by ID_UNIDAD. A null
        /// DS_LIQUIDACION_NOMBRE becomes an empty name, so unit 01-002 shows as "01-002 - ".
        /// </summary>
        public virtual DbSet<unidades> unidades { get; set; }
        public virtual DbSet<unidades_cbtes> unidades_cbtes { get; set; }
        public virtual DbSet<unidades_recibo> unidades_recibo { get; set; }
        public virtual DbSet<unidades_recibos> unidades_recibos { get; set; }
        public virtual DbSet<unidades_tipos> unidades_tipos { get; set; }
        public virtual DbSet<usuarios> usuarios { get; set; }
        public virtual DbSet<usuarios_caja> usuarios_caja { get; set; }
        public virtual DbSet<valores> valores { get; set; }
        public virtual DbSet<variables> variables { get; set; }
        /// <summary>
        /// Reclamo lives in ModeloDatos.Tipos, which this file does not import, hence the full
        /// name.
        /// </summary>
        public virtual DbSet<ModeloDatos.Tipos.Reclamo> Reclamo { get; set; }
        /// <summary>
        /// The property name tsaldosunidads differs from its type. With pluralizing off, the table
        /// takes the type's name, tsaldosunidad, not this property's.
        /// </summary>
        public virtual DbSet<tsaldosunidad> tsaldosunidads { get; set; }
        /// <summary>
        /// TSelectEgresosPeriodo rows have a composite key of idMovimiento and nroLinea. The same
        /// type is what TEGRESOSPERIODOSELECT returns from select_egresos_periodo.
        /// </summary>
        public virtual DbSet<TSelectEgresosPeriodo> TSelectEgresosPeriodos { get; set; }
        /// <summary>
        /// administracions is a read-only IQueryable view over administraciones, not a DbSet, so
        /// the reflection scan skips it and it offers no Add or Remove.
        /// </summary>
        public IQueryable<administraciones> administracions => administraciones;
    }
}
