// TEMPORARY (lead): placeholders until helpers deliver; to be deleted.

namespace ServicioDatos.Azure {
using System; using System.Collections.Generic; using System.Threading.Tasks; using ModeloDatos; using ModeloDatos.Tipos; using AdministracionGlobal.Ayudantes;
public partial class Service {
        public Task<ICollection<IDictionary<string, object>>> CargarGrupoSeparadoLiquidacionFinanciera(string schema, int idConsorcio, string idPeriodo, int idGrupo) { throw new System.NotImplementedException(); }
        public IList<Incidente> CargarIncidente(string schema, int id, int linea) { throw new System.NotImplementedException(); }
        public Task<TLiquidacionFinanciera> CargarLiquidacionFinanciera(string schema, int idConsorcio, string idPeriodo, bool impresion = false) { throw new System.NotImplementedException(); }
        public Task<IDictionary<string, IList<IDictionary<string, object>>>> CargarPorcentajesConceptosConsorcio(string schema, int idConsorcio) { throw new System.NotImplementedException(); }
        public IList<Tipos.TRelacionLibroAfip> CargarRelacionesAfip(string schema, int idAdministracion, int idConsorcio) { throw new System.NotImplementedException(); }
        public IList<TPagoProveedor> DetallesPagoProveedor(string schema, int idMovimiento) { throw new System.NotImplementedException(); }
        public bool EstablecerEstadoOrdenPago(string schema, int idOrden, int viejoEstado, int nuevoEstado, int idUsuario) { throw new System.NotImplementedException(); }
        public bool GenerarOrdenPago(string schema, IList<TDetalleComprobanteProveedor> dets, IList<LineaPago> lineasPago, decimal totalValores, bool chbACuenta, Int16 idCaja, int idUsuario, decimal _totalAPagar, Int32 idProveedor) { throw new System.NotImplementedException(); }
        public bool GuardarLiquidacionExpensas(string schema, int idConsorcio, string idPeriodo, IList<TLineaLiquidacionExpensas> egresos, IList<IDictionary<string, object>> ingresos, consorcios_config config) { throw new System.NotImplementedException(); }
        public IList<TAnulaciones> ListadoAnulaciones(string schema, int tipo, int usuario, DateTime desde, DateTime hasta) { throw new System.NotImplementedException(); }
        public IList<Incidente> ListadoIncidentes(string schema, int idConsorcio, int idResponsable, int idAsigno, short estado, short tipo, int idProveedor, DateTime fechaDesde, DateTime fechaHasta, bool urgencia, string idUnidad, int idAdministracion) { throw new System.NotImplementedException(); }
        public IList<System.Collections.Generic.Dictionary<string, object>> ObtenerCobranzasDeArchivo(string schema, int idArchivo, IList<MedioPago> configTodos) { throw new System.NotImplementedException(); }
        public IList<TCobranzaPorConcepto> ObtenerCobranzasPorConcepto(string schema, int idConsorcio, string idUnidad, string desde, string hasta, Int16 agrupacion) { throw new System.NotImplementedException(); }
        public IList<TOrdenPago> ObtenerOrdenesPago(string schema, int idProveedor, int idUsuario, int idBancoCuenta, DateTime altaDesde, DateTime altaHasta, bool mostrarAnuladas, bool mostrarPagadas) { throw new System.NotImplementedException(); }
        public string PuedeSerAnulado(string schema, int idMovimiento) { throw new System.NotImplementedException(); }
        public IList<ValorConBanco> ValoresEnMovimiento(string schema, int idMovimiento) { throw new System.NotImplementedException(); }
}}
