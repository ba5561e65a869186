/*
 * Handles unit vouchers, a unit receipt report, user login and the web access accounts of unit
 * owners. Each method opens its own context for the given schema through Modelo.ObtenerContexto
 * and finishes with it before returning. Login always reads the "adminglobal" schema, then, for
 * users whose level is not 5, a second context named by the user's dbAdmin. Voucher writes report
 * their outcome as bool or integer codes and do not throw. GenerarUsuariosAcceso proposes account
 * names and flags those that already exist, and GuardarUsuariosAccesoAdministracion creates or
 * resets accounts from rows of that shape.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel.Activation;
using System.Threading.Tasks;
using ModeloDatos;
using ModeloDatos.Tipos;
using ServicioDatos.Azure.Code;
using Microsoft.Data.Extensions;

namespace ServicioDatos.Azure {
	public partial class Service: IService {

		#region Unidades

		/// <summary>
		/// The await runs inside the using block, so the context stays open until the "Subrubros"
		/// rows are fully materialized.
		/// </summary>
		public async Task<Dictionary<string, List<IDictionary<string, object>>>> CargarCombosIngresoComprobantesUnidad(string schema, int idConsorcio) {
			using (var contexto = Modelo.ObtenerContexto(schema)) {
				return new Dictionary<string, List<IDictionary<string, object>>> {
					{ "Subrubros", await contexto.CargarSubrubrosConsorcio(idConsorcio).MaterializeAsync() }
				};
			}
		}

		/// <summary>
		/// Queues one "FC" row per input line and commits them all in one SaveChanges. It returns
		/// true only if at least one row was written, so an empty list gives false; any exception
		/// also gives false.
		/// </summary>
		public bool? GuardarComprobantesUnidad(string schema, IList<LineaComprobante> comprobantes, int idUsuario) {
			string idPeriodo;
			using (var contexto = Modelo.ObtenerContexto(schema)) {
				try {
					foreach (var comprobante in comprobantes) {
						// The period is looked up for each line, so each line gets the current
						// period of its own consortium.
						idPeriodo = ObtenerPeriodoActualConsorcio(schema, comprobante.IdConsorcio).periodo;
						var cbte = new unidades_cbtes {
							CD_CBTE = "FC",
							CD_CBTE_CONCEPTO = contexto.conceptosfacturacion.SingleOrDefault(c => c.id == comprobante.IdSubrubro).codigo
						};
						// A concept code of "NC" flips the sign on the caller's object: an Importe
						// of 150 is stored as -150 in both VL_SALDO and VL_TOTAL, and the input
						// list keeps -150.
						if(cbte.CD_CBTE_CONCEPTO == "NC") {comprobante.Importe = -comprobante.Importe;}
						cbte.CD_CONSORCIO = comprobante.IdConsorcio;
						cbte.CD_USUARIO_ALTA = contexto.usuarios.SingleOrDefault(u => u.ID_USUARIO == idUsuario).CD_USUARIO;
						cbte.DS_CBTE_DETALLE = comprobante.Detalle;
						cbte.DT_ALTA = DateTime.Now;
						cbte.DT_EMISION = comprobante.Emision;
						cbte.DT_VENCE = comprobante.Vencimiento;
						cbte.ID_PERIODO = idPeriodo;
						cbte.ID_UNIDAD = comprobante.IdUnidad;
						cbte.LG_ANULADO = false;
						// Rows are marked "M"; AnularComprobanteUnidad refuses only type "A", so
						// these can later be voided.
						cbte.TP_INGRESO = "M";
						// Balance equals total at creation, which AnularComprobanteUnidad uses to
						// tell an untouched voucher from one with payments applied.
						cbte.VL_SALDO = comprobante.Importe;
						cbte.VL_TOTAL = comprobante.Importe;
						cbte.idConcepto = comprobante.IdSubrubro;
						contexto.unidades_cbtes.Add(cbte);
					}
					return contexto.SaveChanges() > 0;
				} catch {
					return false;
				}
			}

		}

		public async Task<IList<IDictionary<string, object>>> CargarRecibosUnidad(string schema, int[] ids) {
			using (var contexto = Modelo.ObtenerContexto(schema)) {
				var query = contexto.unidades_cbtes.Where(c => ids.Contains(c.ID_CBTE));
				return await query.MaterializeAsync();
			}
		}

		/// <summary>
		/// The function result is listed synchronously inside the using block and then wrapped in
		/// an already completed task.
		/// </summary>
		public Task<IList<IDictionary<string, object>>> CargarRecibosCobranzaUnidadPeriodo(string schema, int idConsorcio, string idPeriodo) {
			using (var contexto = Modelo.ObtenerContexto(schema)) {
				var query = contexto.EjecutarFuncion("rep_recibos_unidad_periodo_ref", new Dictionary<string, object> {
					{"id_consorcio", idConsorcio },
					{"periodo", idPeriodo }
				}, true, true, IDictionaryMaterializer);

				return Task.FromResult((IList<IDictionary<string, object>>)query.ToList());
			}
		}

		/// <summary>
		/// Result codes: 0 voided, -1 type "A", -2 balance differs from total, -3 not in the
		/// consortium's current period, -4 missing or already voided, null on any exception,
		/// including when no period is in course. The checks run in that order, so the first
		/// failing one decides the code.
		/// </summary>
		public int? AnularComprobanteUnidad(string schema, int idComprobante, int idUsuario) {
			try {
				using (var contexto = Modelo.ObtenerContexto(schema)) {
					var cbte = contexto.unidades_cbtes.FirstOrDefault(c => c.ID_CBTE == idComprobante);
					if (cbte != null && !cbte.LG_ANULADO) {
						if (cbte.TP_INGRESO == "A")
							return -1;
						if (cbte.VL_SALDO != cbte.VL_TOTAL)
							return -2;

						var periodoCons = contexto.periodos.FirstOrDefault(p => p.idConsorcio == cbte.CD_CONSORCIO && p.enCurso);
						if (cbte.ID_PERIODO != periodoCons.periodo) return -3;

						// The flag and the anulaciones record are committed by the same
						// SaveChanges, so both persist together.
						cbte.LG_ANULADO = true;

						var anulacion = new anulaciones {
							descripcion = "Anulación de comprobante de Unidad - " + cbte.ID_UNIDAD,
							fecha = DateTime.Now,
							idAnulado = cbte.ID_CBTE,
							idUsuario = idUsuario,
							tipo = 2 //Tipo Comprob. Unidad
						};
						contexto.anulaciones.Add(anulacion);
						contexto.SaveChanges();
						return 0;
					} else
						return -4;
				}
			} catch(Exception) {
				return null;
			}
		}
		#endregion

		#region Reportes

		public IList<IDictionary<string, object>> CargarReporteRecibosUnidad(string schema, int idConsorcio, string idUnidad, DateTime desde, DateTime hasta, bool mostrarAnulados) {
			using (var contexto = Modelo.ObtenerContexto(schema))
				return contexto.EjecutarFuncion("consulta_recibos_unidad", new Dictionary<string, object> {
					{ "id_consorcio", idConsorcio }, { "id_unidad", idUnidad }, { "desde", desde }, { "hasta", hasta }, { "mostrar_anulados", mostrarAnulados }
				}, true, true, IDictionaryMaterializer).ToList();
		}

		#endregion

		#region Usuario

		/// <summary>
		/// Matches the name and the Password.HexString form of clave against an active user.
		/// Returns null when nothing matches or when the linked provider or consortium check fails.
		/// </summary>
		public usuarios IniciarSesion(string nombre, string clave) {
			using (var contexto = Modelo.ObtenerContexto("adminglobal")) {
				var claveHex = Password.HexString(clave);
				var user = contexto.usuarios.SingleOrDefault(u => u.CD_USUARIO == nombre && u.DS_PASS == claveHex && !u.LG_ANULADO);
				if (user != null) {
					var confs = from c in contexto.configuracion_escritorio where c.id_usuario == user.ID_USUARIO select c;
					user.configuracion_escritorio = new List<configuracion_escritorio>();
					foreach(var conf in confs) {
						user.configuracion_escritorio.Add(conf);
					}
					user.ultimo_login = DateTime.Now;
					user.ultima_actividad = DateTime.Now;
					user.online = true;
					var saved = false;

					// For users whose level is not 5 and who have no dbAdmin, it is filled from
					// administraciones. The saved flag keeps the login stamps to a single
					// SaveChanges. Those stamps are stored before the checks below, so a rejected
					// login still records ultimo_login and online.
					if (user.nivel != 5 && string.IsNullOrWhiteSpace(user.dbAdmin) && user.idAdministracion >= 0) {
						user.dbAdmin = contexto.administraciones.FirstOrDefault(a => a.id == user.idAdministracion).nombreDb;
						contexto.SaveChanges();
						saved = true;
					}

					if (!saved) contexto.SaveChanges();

					if (user.nivel != 5) {
						using(var contextoAdministracion = Modelo.ObtenerContexto(user.dbAdmin)) {
							// Level 1 needs a provider whose state is not "A". Level 2 needs an
							// active consortium.
							if(user.nivel == 1) {
								var prov = contextoAdministracion.proveed.FirstOrDefault(p => p.CD_PROVEEDOR == user.idProeevdor);
								if(prov == null || prov.CD_PROVEED_ESTADO == "A"/*esta dado de baja*/)
									return null;
							} else if(user.nivel == 2) {
								var cons = contextoAdministracion.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == user.idConsorcio);
								if(cons == null || !cons.activo)
									return null;
							}
							// The user's caja rows come from the administration database, not from
							// adminglobal.
							foreach(var uc in contextoAdministracion.usuarios_caja.Where(uc => uc.ID_USUARIO == user.ID_USUARIO)) {
								user.usuarios_caja.Add(uc);
							}
						}
					}
				}
				return user;
			}
		}

		public IList<usuarios_caja> EstablecerCaja(string schema, int idUsuario) {
			using (var contexto = Modelo.ObtenerContexto(schema)) {
				return contexto.usuarios_caja.Where(uc => uc.ID_USUARIO == idUsuario).ToList();
			}
		}

		/// <summary>
		/// Builds names as "{idAdministracion}_{idConsorcio}_{NO_UNIDAD}_{DS_LIQUIDACION_NOMBRE}"
		/// and skips units of type "PT".
		/// </summary>
		public IList<UsuarioConPass> GenerarUsuariosAcceso(string schema, int idConsorcio, int idAdministracion)
		{
			using (var contexto = Modelo.ObtenerContexto(schema))
			{
				var adminConso = idAdministracion.ToString() + "_" + idConsorcio.ToString() + "_";

				var query = from unidad in contexto.unidades where unidad.CD_CONSORCIO == idConsorcio
							select new { unidad, nombre = adminConso + unidad.NO_UNIDAD + "_" + (unidad.DS_LIQUIDACION_NOMBRE ?? "") };
				query = from unidad in query where unidad.unidad.CD_UNIDAD_TIPO != "PT" select unidad;
				query = query.OrderBy(unidad => unidad.unidad.NO_UNIDAD);
				var users = from unidad in query
							select new UsuarioConPass
							{
								Nombre = unidad.nombre
							};
				var lista = users.ToList();
				foreach (var usuario in lista)
				{
					// Example: "3_12_4B_Pérez, Juan" loses its comma and accent and splits to
					// "3_12_4B_Perez". A null name gives "3_12_4B_", whose trailing underscore is
					// removed. Only lowercase accented vowels are replaced.
					var palabras = usuario.Nombre.Replace(",","").Replace(".", "").Replace("/","").Replace("'","").Replace("á", "a").Replace("é", "e").Replace("í", "i").Replace("ó", "o").Replace("ú", "u").Split(' ');
					var elige = palabras[0];
					if (elige.EndsWith("_")) elige = elige.Remove(elige.Length - 1);
					usuario.Nombre = elige.Replace(" ", "");
				}
				// Existing users are looked up once, by the names as they end up
				var nombres = lista.Select(u => u.Nombre).ToList();
				var existentes = contexto.usuarios.Where(u => nombres.Contains(u.CD_USUARIO)).Select(u => u.CD_USUARIO).ToList();
				foreach (var usuario in lista)
					usuario.Pass = existentes.Contains(usuario.Nombre) ? "true" : "false";
				return lista.OrderBy(u=>u.Nombre).ToList();
			}
		}

		public async Task<IList<IDictionary<string, object>>> GenerarUsuariosAccesoAdministracion(string schema, int idConsorcio) {
			using (var contexto = Modelo.ObtenerContexto(schema)) {
				var query = contexto.EjecutarFuncion("ObtenerUsuariosWeb", new { id_consorcio = idConsorcio }, true, true, IDictionaryMaterializer);


				return await query.MaterializeAsync();
			}
		}

		/// <summary>
		/// Rows with Pass false are created, and rows with both Pass and pisar true are reset; all
		/// other rows are ignored. These keys must hold bool values or the casts throw. It always
		/// returns null.
		/// </summary>
		public IDictionary<string, object> GuardarUsuariosAccesoAdministracion(string schema, IList<IDictionary<string, object>> usuarios, int idUsuarioAlta) {
			using (var contexto = Modelo.ObtenerContexto(schema)) {
				var crear = usuarios.Where(u => !(bool)u["Pass"]);
				var modificar = usuarios.Where(u => (bool)u["Pass"] && (bool)u["pisar"]);
				var admin = contexto.administraciones.FirstOrDefault(a => a.nombreDb == schema);
				// New ids continue from the current maximum and are incremented locally for each
				// created user.
				int idNuevoUsuario = contexto.usuarios.Max(usu => usu.ID_USUARIO) + 1;
				foreach (var u in crear) {
					var nuevo = new usuarios();
					var idUnidad = (string)u["id_unidad"];
					var nombre = (string)u["Nombre"];
					var unidad = contexto.unidades.FirstOrDefault(uni => uni.ID_UNIDAD == idUnidad);
					var mail = (string)u["mail"];
					if (!string.IsNullOrWhiteSpace(mail)) {
						// Only the first of several comma-separated addresses is kept, so
						// "a@x,b@y" becomes "a@x".
						if (mail.Contains(',')) mail = mail.Split(',')[0];
					}
					nuevo.ID_USUARIO = idNuevoUsuario++;
					// New accounts start with DS_PASS "NUEVO" and bloqueado true; reset accounts
					// get the same values below.
					nuevo.DS_PASS = "NUEVO";
					nuevo.CD_USUARIO = nombre;
					nuevo.DS_USUARIO = (string)u["nombre_destinatario"];
					nuevo.DS_MAIL = mail;
					nuevo.nivel = 2;
					nuevo.DT_ALTA = DateTime.Now;
					nuevo.ID_USUARIO_ALTA = idUsuarioAlta;
					nuevo.LG_ANULADO = false;
					nuevo.bloqueado = true;
					nuevo.idAdministracion = admin.id;
					nuevo.idConsorcio = unidad.CD_CONSORCIO;
					nuevo.idUnidad = idUnidad;
					nuevo.dbAdmin = schema;
					contexto.usuarios.Add(nuevo);
				}
				foreach (var u in modificar) {
					var idUsuario = Convert.ToInt32(u["id_usuario"]);
					var usuario = contexto.usuarios.FirstOrDefault(us => us.ID_USUARIO == idUsuario);
					if (usuario != null) {
						usuario.DS_USUARIO = (string)u["nombre_destinatario"];
						usuario.DS_MAIL = (string)u["mail"];
						usuario.nivel = 2;
						usuario.DS_PASS = "NUEVO";
						usuario.DT_ALTA = DateTime.Now;
						usuario.ID_USUARIO_ALTA = idUsuarioAlta;
						usuario.LG_ANULADO = false;
						usuario.bloqueado = true;
						usuario.ultima_actividad = null;
						usuario.ultimo_login = null;
						usuario.dbAdmin = schema;
						// AttachAsModified marks the entity as changed, and the single SaveChanges
						// below commits creations and resets together.
						contexto.usuarios.AttachAsModified(usuario);
					}
				}
				contexto.SaveChanges();
			}
			return null;
		}
		#endregion
	}
}
