/*
 * Read-side service operations about suppliers (proveed), each opening its own ModeloDatosContext
 * for the given schema and disposing it before returning. Some operations read entity sets
 * directly, some run raw SQL through Modelo.EjecutarConsulta, and some call database functions
 * through Modelo.EjecutarFuncion or EjecutarFuncionConMultiplesResultados. The liquidation-related
 * methods first load the consortium report for a period and use the supplier and voucher ids found
 * there to filter their queries.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.Data.Extensions;
using ModeloDatos;
using ModeloDatos.Tipos;
using Newtonsoft.Json;
using ServicioDatos.Azure.Code;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.ServiceModel.Activation;
using System.Threading;
using System.Threading.Tasks;
namespace ServicioDatos.Azure;

public partial class Service : IService
{
	public IList<sitiva> CargarSituacionesIva(string schema)
	{
		using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
		{
			return Modelo.EjecutarConsulta<sitiva>(context, @"SELECT * FROM sitiva ORDER BY ""NO_ORDEN"";", null, true, true).ToList();
		}
	}

	public IList<telefonos> ObtenerTelefonosProveedor(string schema, int idProveedor)
	{
		using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
		{
			// The supplier id is passed in the argument array rather than written into the SQL
			// text, and it is matched against telefonos.id.
			return Modelo.EjecutarConsulta<telefonos>(context, @"SELECT * FROM telefonos WHERE id = @P_1;", new object[] { idProveedor }, true, true).ToList();
		}
	}

	public IList<proveed> CargarProveedoresQueMuestranDatosEnLiquidacion(string schema, int idConsorcio, string idPeriodo)
	{
		using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
		{
			// The report is loaded through CargarReporteConsorcio with the schema, not with this
			// context. Rows whose idProveedor is zero or negative are dropped before the ids are
			// used as a Contains filter.
			var reporte = CargarReporteConsorcio(schema, idConsorcio, idPeriodo);

			var proveedoresEnReporte = reporte
				.Where(r => r.idProveedor > 0)
				.Select(r => r.idProveedor);

			// proveedoresEnReporte is an in-memory sequence, so its ids are enumerated when this
			// query runs and sent to the database as a list of values.
			return context.proveed
				.Where(p => p.mostrar_datos_en_liquidacion && proveedoresEnReporte.Contains(p.CD_PROVEEDOR))
				.ToList();
		}
	}

	public IList<liquidacion> CargarSueldosEnLiquidacion(string schema, int idConsorcio, string idPeriodo)
	{
		using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
		{
			var reporte = CargarReporteConsorcio(schema, idConsorcio, idPeriodo);

			// Solo los sueldos de los proveedores que aparecen en las liquidaciones que se están emitiendo
			var proveedoresEnReporte = reporte
				.Where(r => r.idProveedor > 0)
				.Select(r => r.idProveedor);

			// Only report rows that carry both a positive supplier id and a positive
			// voucher-detail id contribute voucher ids.
			var cbtesEnReporte = reporte
				.Where(r => r.idProveedor > 0 && r.idCbteDetalle > 0)
				.Select(c => c.idCbteDetalle);

			// Include loads the header proveed_cbtes with each detail, so NO_CBTE is still
			// readable after AsEnumerable switches to in-memory processing.
			var detalles = context.proveed_cbtes_detalle
				.Include("proveed_cbtes")
				.Where(cb =>
					proveedoresEnReporte.Contains(cb.CD_PROVEED_DETALLE) &&
					cb.proveed_cbtes.CD_CBTE_CONCEPTO == "CS" &&
					cbtesEnReporte.Contains(cb.ID_CBTE));

			// NO_CBTE must contain a hyphen, because the text after the first one becomes the
			// liquidation id. For example, "A-42" splits into "A" and "42" and gives 42. A value
			// with no hyphen makes the [1] index throw, and non-numeric text makes Convert.ToInt32
			// throw.
			return detalles.AsEnumerable()
				.Select(c => Convert.ToInt32(c.proveed_cbtes.NO_CBTE.Split(new char[] { '-' })[1]))
				.Select(idLiq => CargarLiquidacion(schema, idLiq)).ToList();
		}
	}

	public IList<TInfoProveedorUnidadTooltipIncidente> CargarDatosProveedorUnidadParaTooltip(string schema, int idProveedor, string idUnidad)
	{
		using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
		{
			var parametros = new Dictionary<string, object>()
			{
				{ "id_proveedor", idProveedor },
				{ "id_unidad", idUnidad },
			};

			return Modelo.EjecutarFuncion<TInfoProveedorUnidadTooltipIncidente>(context, "info_proveedor_unidad_tooltip_incidente", parametros, true, false, null, false).ToList();
		}
	}

	public async Task<IDictionary<string, IList<IDictionary<string, object>>>> CargarProveedorYCombosAbm(string schema, int idProveedor)
	{
		using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
		{
			// This constant is sent as the OID_TABLA value in the descriptor for the first result
			// set only.
			const int OPCION_MOSTRAR_PROVEEDOR = -1;
			// Each dictionary describes one result set of detalles_proveed, in order. The twelve
			// results are then read by position, so this list and the keys below must stay in the
			// same order.
			var info = (await Modelo.EjecutarFuncionConMultiplesResultados(context, "detalles_proveed", new Dictionary<string, object>() { { "id_proveedor", idProveedor } },
				new List<Dictionary<string, object>>() 
				{ 
					new Dictionary<string, object>() { {"OID_TABLA", OPCION_MOSTRAR_PROVEEDOR }, { "tipo", Modelo.TIPO_BUSQUEDA_TEXTO }  },
					new Dictionary<string, object>() { { "ADUANA", Modelo.TIPO_BUSQUEDA_NUMERICO } },
					new Dictionary<string, object>() { { "CATEG_IVA", Modelo.TIPO_BUSQUEDA_NUMERICO } },
					new Dictionary<string, object>() { { "CATEG_PROV", Modelo.TIPO_BUSQUEDA_NUMERICO } },
					new Dictionary<string, object>() { { "COND_IVA", Modelo.TIPO_BUSQUEDA_NUMERICO } },
					new Dictionary<string, object>() { { "COND_PROV", Modelo.TIPO_BUSQUEDA_NUMERICO } },
					new Dictionary<string, object>() { { "CD_COB_METODO_PAGO", Modelo.TIPO_BUSQUEDA_NUMERICO } },
					new Dictionary<string, object>() { { "COND_VENTA", Modelo.TIPO_BUSQUEDA_NUMERICO } },
					new Dictionary<string, object>() { { "cod_agente_retencion", Modelo.TIPO_BUSQUEDA_NUMERICO } },
					new Dictionary<string, object>() { { "ID_MET_CUOTAS", Modelo.TIPO_BUSQUEDA_NUMERICO } },
					new Dictionary<string, object>() { { "NO_UNIDAD", Modelo.TIPO_BUSQUEDA_NUMERICO } },
					new Dictionary<string, object>() { { "TALONARIO_AFIP", Modelo.TIPO_BUSQUEDA_NUMERICO } }
				})).ToList();

			return new Dictionary<string, IList<IDictionary<string, object>>>()
			{
				{ "proveedor", info[0] },
				{ "aduana", info[1] },
				{ "categoriasIva", info[2] },
				{ "categoriasCuentaCorriente", info[3] },
				{ "condicionesIva", info[4] },
				{ "condicionesCuentaCorriente", info[5] },
				{ "metodosPago", info[6] },
				{ "condicionesVenta", info[7] },
				{ "codigoAgenteRetencion", info[8] },
				{ "cantCuotasPagoMovimiento", info[9] },
				{ "condicionIngresosBrutos", info[10] },
				{ "tiposDeTalonarios", info[11] },
			};
		}
	}

	public IList<InfoProveedorParaPagos> InfoProveedoresParaPagos(string schema)
	{
		// The invariant culture is set on the calling thread and is not restored afterwards, so
		// later work on that thread keeps it.
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
		{
			// -1 is passed as id_proveedor instead of a specific supplier id.
			var resultado = Modelo.EjecutarFuncion<InfoProveedorParaPagos>(context, "detalles_proveed_para_pagos", new Dictionary<string, object>()
			{
				{ "id_proveedor", -1 },
			}, true, true, null, false);

			return resultado.ToList();
		}
	}

	public IList<TDetalleComprobanteProveedor> ObtenerDetallesComprobantesProveedor(string schema, int idProveedor)
	{
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
		{
			var resultado = Modelo.EjecutarFuncion<TDetalleComprobanteProveedor>(context, "detalle_cbtes_proveedor", new Dictionary<string, object>()
			{
				{ "id_proveedor", idProveedor },
			}, true, false, null, false);

			// Ordering happens in memory after the function returns, newest fecha first.
			return resultado.OrderByDescending(r => r.fecha).ToList();
		}
	}

	public proveed_cbtes_detalle ObtenerDetalleComprobanteProveedorPorPK(string schema, int idComprobante, int linea)
	{
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
		{
			// Both the voucher id and the line number are matched, and null is returned when no
			// row fits.
			return context.proveed_cbtes_detalle.FirstOrDefault(c => c.ID_CBTE == idComprobante && c.NO_LINEA == linea);
		}
	}

	public proveed_cbtes ObtenerComprobanteProveedorPorPK(string schema, int idComprobante)
	{
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		using (ModeloDatosContext context = Modelo.ObtenerContexto(schema))
		{
			// Returns null when no voucher has that id.
			return context.proveed_cbtes.FirstOrDefault(c => c.ID_CBTE == idComprobante);
		}
	}

	public bool GuardarOpago(string schema)
	{
		return true;
	}
}
