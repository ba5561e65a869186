/*
 * Reads and writes incidents with their numbered detail lines, the type and state catalogs, and
 * per-consortium accounting periods. Each method opens a fresh context for the given schema and
 * disposes it before returning. Incident writes map the incoming Incidente list onto an incidente
 * header plus incidente_detalle rows keyed by incident id and line number. Combo data comes either
 * from LINQ over tipo and estado, where id_administracion -1 marks rows shared by every
 * administration, or from stored procedures whose result sets are read in a fixed order. Several
 * writes catch exceptions and report failure through a returned message or -1 rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Globalization;
using System.Threading;
using System.Data.Entity;
using System.Data;
using EFExtensions;
using Microsoft.Data.Extensions;
using ServicioDatos.Azure.Code;
using ModeloDatos;
using ModeloDatos.Tipos;

namespace ServicioDatos.Azure {
	public partial class Service : IService {
        #region Incidentes
        /// <summary>
        /// The list carries one element per detail line, and its first element also supplies the
        /// header fields (id, assigner, state, header description, type). An id of -1 on the first
        /// element creates a new incident with all lines. Any other id loads that incident, then
        /// updates matching lines or appends new ones. Returns a status message, which on failure
        /// includes the exception and inner exception text.
        /// </summary>
        public string GuardarIncidente(String schema, IList<Incidente> incidente, int idAdministracion) {
			// Sets the invariant culture on the calling thread so formatting during the save does
			// not depend on the host locale; the previous culture is not restored afterwards.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

			try {
				using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema)) {
					// An empty list makes First throw here, and the catch below turns that into
					// the error message.
					int idInci = incidente.First().Id;
					incidente incidenteModelo;
					if (idInci == -1) {
						// The header date is the server's local time at save, while each detail
						// line keeps its own Alta date.
						incidenteModelo = new incidente() {
							id = -1,
							id_usuario = incidente.First().IdAsigno,
							id_estado = incidente.First().IdEstado,
							descripcion = incidente.First().EncabezadoDescripcion,
							fecha = DateTime.Now,
							urgencia = false,
							id_tipo = incidente.First().IdTipo,
							id_administracion = idAdministracion,
						};
						contexto.incidente.Add(incidenteModelo);

						foreach (var inciDet in incidente) {
							// Each detail is tied to the new header both by id_incidente and by
							// the navigation properties set below.
							incidente_detalle inciDetModelo = new incidente_detalle() {
								id_incidente = incidenteModelo.id,
								linea = inciDet.Linea,
								id_responsable = inciDet.IdResponsable,
								id_asigno = inciDet.IdAsigno,
								id_consorcio = inciDet.IdConsorcio,
								id_unidad = inciDet.IdUnidad,
								id_proveedor = inciDet.IdProveedor,
								id_tipo = inciDet.IdTipo,
								id_estado = inciDet.IdEstado,
								fecha = inciDet.Alta,
								vencimiento = inciDet.Vencimiento,
								descripcion = inciDet.Descripcion,
								importe = inciDet.Importe,
								id_administracion = idAdministracion,
							};
							// Looks up the tipo and estado entities by id with one query each per
							// line; FirstOrDefault leaves the navigation null when no row matches.
							inciDetModelo.tipo = contexto.tipo.FirstOrDefault(t => t.id == inciDet.IdTipo);
							inciDetModelo.estado = contexto.estado.FirstOrDefault(t => t.id == inciDet.IdEstado);

							inciDetModelo.incidente = incidenteModelo;
							incidenteModelo.incidente_detalle.Add(inciDetModelo);
						}
					}
					else {
						// Loads the existing header with its details, type and state in one query.
						// If no incident has that id, FirstOrDefault returns null, the next line
						// throws, and the catch reports an error.
						incidenteModelo = contexto.incidente.Include("incidente_detalle").Include("tipo")
							.Include("estado").FirstOrDefault(i => i.id == idInci);
						// Only the header description is updated here; the header's state, type
						// and assigner keep their stored values.
						incidenteModelo.descripcion = incidente.First().EncabezadoDescripcion;

						foreach (var inciDet in incidente) {
							incidente_detalle incidenteDetalle = incidenteModelo.incidente_detalle
								.FirstOrDefault(c => c.id_incidente == inciDet.Id && c.linea == inciDet.Linea);
							if (incidenteDetalle != null) {
								// Only these fields are overwritten on an existing line; line
								// number, assigner, creation date, importe and id_administracion
								// keep their stored values.
								incidenteDetalle.descripcion = inciDet.Descripcion;
								incidenteDetalle.vencimiento = inciDet.Vencimiento;
								incidenteDetalle.id_proveedor = inciDet.IdProveedor;
								incidenteDetalle.id_responsable = inciDet.IdResponsable;
								incidenteDetalle.id_consorcio = inciDet.IdConsorcio;
								incidenteDetalle.id_unidad = inciDet.IdUnidad;
								incidenteDetalle.tipo = contexto.tipo.FirstOrDefault(t => t.id == inciDet.IdTipo);
								incidenteDetalle.estado = contexto.estado.FirstOrDefault(e => e.id == inciDet.IdEstado);
							} else {
								incidente_detalle inciDetModelo = new incidente_detalle() {
									id_incidente = incidenteModelo.id,
									linea = inciDet.Linea,
									id_responsable = inciDet.IdResponsable,
									id_asigno = inciDet.IdAsigno,
									id_consorcio = inciDet.IdConsorcio,
									id_unidad = inciDet.IdUnidad,
									id_proveedor = inciDet.IdProveedor,
									id_tipo = inciDet.IdTipo,
									id_estado = inciDet.IdEstado,
									fecha = inciDet.Alta,
									vencimiento = inciDet.Vencimiento,
									descripcion = inciDet.Descripcion,
									importe = inciDet.Importe,
									id_administracion = idAdministracion,
								};
								inciDetModelo.tipo = contexto.tipo.FirstOrDefault(t => t.id == inciDet.IdTipo);
								inciDetModelo.estado = contexto.estado.FirstOrDefault(e => e.id == inciDet.IdEstado);
								incidenteModelo.incidente_detalle.Add(inciDetModelo);
							}
						}
					}
					// One SaveChanges persists the header and every detail change together.
					contexto.SaveChanges();
				}
				return "Incidente guardado.";
			}
			catch(Exception exc) {               
                return "Hubo un error al guardar: " + exc.Message + (exc.InnerException != null ? " InnerException: " + exc.InnerException.Message : "");
			}
		}
        
		public IList<ComboItem> TiposCombos(string schema, bool mostrarTodos, int idAdministracion) {
			using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema)) {
				var retorno = 
					(from tipo in contexto.tipo where tipo.id_administracion == idAdministracion || tipo.id_administracion == -1 orderby tipo.nombre
					 select new ComboItem() {
						 Activo = tipo.activo,
						 ID = tipo.id,
						 Nombre = tipo.nombre
					 }).ToList();

				if (mostrarTodos) {
					retorno.Insert(0, new ComboItem() {
						Activo = true,
						ID = -1,
						Nombre = "[Todos]"
					});
				}
				return retorno;
			}
		}

        /// <summary>
        /// Same shape as TiposCombos, but states are not ordered and every item is reported active
        /// regardless of the row.
        /// </summary>
        public IList<ComboItem> EstadosCombos(String schema, bool mostrarTodos, int idAdministracion) {
 			using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema)) {
				var retorno = 
					(from estado in contexto.estado where estado.id_administracion == idAdministracion || estado.id_administracion == -1 
					 select new ComboItem() {
						 Activo = true,
						 ID = estado.id,
						 Nombre = estado.nombre
					 }).ToList();

				if (mostrarTodos) {
					retorno.Insert(0, new ComboItem() {
						Activo = true,
						ID = -1,
						Nombre = "[Todos]"
					});
				}
				return retorno;
			}
		}

        /// <summary>
        /// Moves one detail line to incident idNuevo by deleting it and recreating it as the next
        /// line number there; if it was the old incident's only line, the old header is deleted
        /// too. Work runs in a read-committed transaction, and any exception leaves it uncommitted
        /// and returns the error message.
        /// </summary>
        public string MoverIncidente(string schema, Incidente incidente, int idNuevo, int idAdministracion) {
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			bool retorno = false;
			// The context is disposed explicitly after the transaction block rather than by a
			// using statement.
			ModeloDatosContext _context = Modelo.ObtenerContexto(schema);
			using (var trans = _context.Database.BeginTransaction(IsolationLevel.ReadCommitted)) {
				try {
					int viejoId = incidente.Id;
					// Counts the old incident's lines before the removal; a count of 1 means the
					// moved line is its last one, so the header is removed below.
					int detallesCount = _context.incidente_detalle.Where(i => i.id_incidente == viejoId).Count();

					// First throws when that line does not exist, which ends in the catch and the
					// error message.
					incidente_detalle detalleMovido = _context.incidente_detalle.First(i => i.id_incidente == incidente.Id && i.linea == incidente.Linea);
					_context.incidente_detalle.Remove(detalleMovido);

					incidente incidenteModelo =
						_context.incidente.Include("incidente_detalle").FirstOrDefault(i => i.id == idNuevo);

					short maxLinea = incidenteModelo.incidente_detalle.Max(i => i.linea);
					maxLinea++;

					// The moved line takes its values from the incoming Incidente, not from the
					// deleted row, so the caller's values replace whatever that row held.
					detalleMovido = new incidente_detalle() {
						id_incidente = idNuevo,
						linea = maxLinea,
						id_responsable = incidente.IdResponsable,
						id_asigno = incidente.IdAsigno,
						id_consorcio = incidente.IdConsorcio,
						id_unidad = incidente.IdUnidad,
						id_proveedor = incidente.IdProveedor,
						id_tipo = incidente.IdTipo,
						id_estado = incidente.IdEstado,
						fecha = incidente.Alta,
						vencimiento = incidente.Vencimiento,
						descripcion = incidente.Descripcion,
						importe = incidente.Importe,
						id_administracion = idAdministracion
					};

					incidenteModelo.incidente_detalle.Add(detalleMovido);

					if (detallesCount == 1) {
						incidente incidenteViejo = _context.incidente.FirstOrDefault(i => i.id == viejoId);
						_context.incidente.Remove(incidenteViejo);
					}

					// Deletion, insertion and optional header removal are saved together and
					// committed only if SaveChanges succeeds.
					_context.SaveChanges();
					trans.Commit();
					retorno = true;
				} catch {
					retorno = false;
				}
			}
			_context.Dispose();

			return retorno ? "Incidente guardado correctamente" : "Hubo un error al guardar.";
		}

        /// <summary>
		/// Cambia el vencimiento de los detalles de incidentes que cumplen con los filtros indicados
		/// </summary>
		/// <param name="schema">Esquema a usar</param>
		/// <param name="idConsorcio">Consorcio seleccionado (-1 para Todos)</param>
		/// <param name="idResponsable">Responsable seleccionado (-1 para Todos)</param>
		/// <param name="idAsigno">Asignado seleccionado (-1 para Todos)</param>
		/// <param name="estado">Estado seleccionado (-1 para Todos, -2 para En Proceso</param>
		/// <param name="tipo">Tipo seleccionado (-1 para Todos)</param>
		/// <param name="idProveedor">Proveedor seleccionado (-1 para Todos)</param>
		/// <param name="fechaDesde">Fecha desde (puede ser nula)</param>
		/// <param name="fechaHasta">Fecha hasta (puede ser nula)</param>
		/// <param name="idUnidad">Unidad seleccionado ("00-000" para Todos)</param>
		/// <param name="idAdministracion">Administración de los incidentes</param>
		/// <param name="nuevoVencimiento">Nuevo vencimiento a poner</param>
		/// <returns>Mensaje de respuesta a la aplicación</returns>
		public string CambiarVencimientoIncidentes(string schema, int idConsorcio, int idResponsable, int idAsigno,
			short estado, short tipo, int idProveedor, DateTime fechaDesde, DateTime fechaHasta, string idUnidad, 
			int idAdministracion, DateTime nuevoVencimiento) {
			bool retorno = false;
			short _estado;

			try {
				using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema)) {
					// -2 (in process) becomes -1 for the exact-state test so that test is skipped,
					// and the separate -2 clause below keeps only states 1 and 2. For example,
					// estado 3 keeps state 3, while estado -2 keeps states 1 or 2.
					_estado = (short)(estado == -2 ? -1 : estado);
					// Each filter is written as a conditional so that its sentinel (-1, "00-000",
					// DateTime.MinValue or MaxValue) disables it. The responsible filter also
					// keeps lines whose responsible is -1. Both date bounds are inclusive and
					// apply to the current vencimiento.
					var incidentesDetalle = contexto.incidente_detalle.Include("estado").Include("tipo")
						.Where(detalle => detalle.id_administracion == idAdministracion
						&& (idConsorcio > -1 ? detalle.id_consorcio == idConsorcio : true)
						&& (idResponsable > -1 ? detalle.id_responsable == idResponsable || detalle.id_responsable == -1 : true)
						&& (idAsigno > -1 ? detalle.id_asigno == idAsigno : true)
						&& (idUnidad != "00-000" ? detalle.id_unidad == idUnidad : true)
						&& (idProveedor > -1 ? detalle.id_proveedor == idProveedor : true)
						&& (fechaDesde != DateTime.MinValue ? detalle.vencimiento >= fechaDesde : true)
						&& (fechaHasta != DateTime.MaxValue ? detalle.vencimiento <= fechaHasta : true)
						&& (_estado > -1 ? detalle.estado.id == _estado : true)
						&& (estado == -2 ? (detalle.estado.id == 1 || detalle.estado.id == 2) : true)
						&& (tipo > -1 ? detalle.tipo.id == tipo : true));

					// Enumerating the query loads the matching lines into the context, and the
					// single SaveChanges writes every changed vencimiento. Matching no lines still
					// reports success.
					foreach (var incidenteDetalle in incidentesDetalle) {
						incidenteDetalle.vencimiento = nuevoVencimiento;
					}
					contexto.SaveChanges();
					retorno = true;
				}
			}
			catch {
				retorno = false;
			}
			return retorno ? "Vencimientos cambiados correctamente." : "Hubo un error al cambiar los vencimientos.";
		}
        #endregion
        #region Tipos
        /// <summary>
        /// Returns the administration's types plus shared types (id_administracion -1), ordered by
        /// id; ToList runs the query before the context is disposed.
        /// </summary>
        public IList<tipo> ListadoTipos(string schema, int idAdministracion) {
			using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema)) {
				return contexto.tipo.Where(_tipo => _tipo.id_administracion == idAdministracion || _tipo.id_administracion == -1).OrderBy(t => t.id).ToList();
			}
		}

		/// <summary>
		/// Updates the type with the given id, or creates one when the id is -1, and returns the
		/// saved id. Any failure, including an unknown id in First, returns -1.
		/// </summary>
		public int GuardarTipo(string schema, tipo tipo) {
			bool res = false;
			int id = -1;
			try {
				using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema)) {
					if (tipo.id != -1) {
						tipo _tipo = contexto.tipo.First(t => t.id == tipo.id);
						_tipo.nombre = tipo.nombre;
						_tipo.id_administracion = tipo.id_administracion;
						_tipo.activo = tipo.activo;
						contexto.SaveChanges();
						id = _tipo.id;
					} else {
						// New ids are max+1 across all administrations; for example, ids 1, 2 and
						// 7 give 8. Max throws on an empty table, so the catch falls back to 1.
						int maxID = 1;
						try {
							maxID = contexto.tipo.Max(t => t.id) + 1;
						} catch {
							maxID = 1;
						}
						// New types always start active, ignoring the incoming activo flag.
						tipo _tipo = new tipo {
							id = maxID,
							nombre = tipo.nombre,
							id_administracion = tipo.id_administracion,
							activo = true
						};
						contexto.tipo.Add(_tipo);
						contexto.SaveChanges();
						id = _tipo.id;
					}
					res = true; 
				}
			}
			catch {
				res = false;
			}
			return res ? id : -1;
		}

		#endregion
		#region Procedimientos Almacenados (incidentes)
		/// <summary>
		/// Calls the database function responsable_incidente with the incident id as its only
		/// parameter and returns its scalar int result.
		/// </summary>
		public int ResponsableIncidente(string schema, int incidente) {
			using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema)) {
				var parameters = new Dictionary<string, object>();
				parameters.Add("incidente", incidente);
				return Modelo.EjecutarFuncionEscalar<int>(contexto, "responsable_incidente", parameters, true, false);
			}
		}

		/// <summary>
		/// Runs one stored procedure that returns up to five result sets, read in order as
		/// consortia, suppliers, users, types and states. Any set the procedure does not return
		/// leaves that property unassigned.
		/// </summary>
		public async Task<CombosIncidentes> CargarCombosIncidentes(string schema, int idAdministracion) {
			CombosIncidentes ret = new CombosIncidentes();
			using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema)) {
				var command = Modelo.CreateStoreCommand(contexto, "select_consorcios_proveedores_usuarios_tipos_estados",
					CommandType.StoredProcedure);

				var param = command.CreateParameter();
				param.DbType = DbType.Int32;
				param.ParameterName = "id_admin";
				param.Value = idAdministracion;
				command.Parameters.Add(param);
				// The connection is opened by hand because the transaction is begun directly on
				// it.
				command.Connection.Open();
				// Read-uncommitted isolation lets the read see rows other transactions have not
				// yet committed; the transaction is committed once all sets are read.
				using (var trans = command.Connection.BeginTransaction(IsolationLevel.ReadUncommitted)) {
					using (var reader = await Modelo.EjecutarReader(command, command.Connection, trans)) {
						ret.Consorcios = reader.Materialize<ComboItem>().ToList();
						// Each NextResult advances to the following set, so this order must match
						// the procedure's output; once it returns false, the later checks return
						// false as well.
						if (reader.NextResult()) {
							ret.Provedores = reader.Materialize<ComboItem>().ToList();
						}
						if (reader.NextResult()) {
							ret.Usuarios = reader.Materialize<ComboItem>().ToList();
						}
						if (reader.NextResult()) {
							ret.Tipos = reader.Materialize<ComboItem>().ToList();
						}
						if (reader.NextResult()) {
							ret.Estados = reader.Materialize<ComboItem>().ToList();
						}
					}
					trans.Commit();
				}
			}
			return ret;
		}

		/// <summary>
		/// Same five-set read as CargarCombosIncidentes, but the procedure also receives
		/// mostrar_usuarios_especiales. Here the transaction uses the provider's default isolation,
		/// and the finally block closes the connection even when reading fails.
		/// </summary>
		public async Task<CombosIncidentes> CargarCombosIncidentesNuevo(string schema, int idAdministracion, bool mostrarEspeciales) {
			CombosIncidentes ret = new CombosIncidentes();
			using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema)) {
				var command = Modelo.CreateStoreCommand(contexto, "select_consorcios_proveedores_usuarios_tipos_estados_nuevo",
					CommandType.StoredProcedure);

				var param = command.CreateParameter();
				param.DbType = DbType.Int32;
				param.ParameterName = "id_admin";
				param.Value = idAdministracion;
				command.Parameters.Add(param);

				param = command.CreateParameter();
				param.DbType = DbType.Boolean;
				param.ParameterName = "mostrar_usuarios_especiales";
				param.Value = mostrarEspeciales;
				command.Parameters.Add(param);

				command.Connection.Open();
                try
                {
                    using (var trans = command.Connection.BeginTransaction())
                    {
                        using (var reader = await Modelo.EjecutarReader(command, command.Connection, trans))
                        {
                            ret.Consorcios = reader.Materialize<ComboItem>().ToList();
                            if (reader.NextResult())
                            {
                                ret.Provedores = reader.Materialize<ComboItem>().ToList();
                            }
                            if (reader.NextResult())
                            {
                                ret.Usuarios = reader.Materialize<ComboItem>().ToList();
                            }
                            if (reader.NextResult())
                            {
                                ret.Tipos = reader.Materialize<ComboItem>().ToList();
                            }
                            if (reader.NextResult())
                            {
                                ret.Estados = reader.Materialize<ComboItem>().ToList();
                            }
                        }
                        trans.Commit();
                    }
                }
                finally {
                    if (command.Connection.State == ConnectionState.Open) {
                        command.Connection.Close();
                    }
                }
			}
			return ret;
		}
        #endregion
        #region Periodos
        /// <summary>
        /// Returns the consortium's period marked enCurso; Single throws when there is none or more
        /// than one.
        /// </summary>
        public periodos ObtenerPeriodoActualConsorcio(String schema, int idConsorcio) {
			using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema)) {
				return Modelo.EjecutarConsulta<periodos>(contexto,
					@"SELECT * FROM periodos WHERE ""idConsorcio"" = @P_1 AND ""enCurso""=true;", new object[] {
							idConsorcio }, true, true).Single();
			}
		}

		/// <summary>
		/// Loads a period by consortium and period code through parameterised raw SQL; Single
		/// throws unless exactly one row matches.
		/// </summary>
		public periodos CargarPeriodoConsorcio(String schema, int idConsorcio, String idPeriodo) {
			using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema)) {
				return contexto.periodos.SqlQuery(@"SELECT * FROM periodos WHERE ""idConsorcio"" = @p0 AND periodo = @p1;", idConsorcio, idPeriodo).Single();
            }
        }

		/// <summary>
		/// Finds the period whose apertura is strictly before fecha and whose cierre is null or
		/// strictly after it. A fecha exactly equal to either apertura or cierre therefore matches
		/// neither bound.
		/// </summary>
		public periodos CargarPeriodoConsorcioPorFecha(String schema, int idConsorcio, DateTime fecha) {
			using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema)) {
				return contexto.periodos.SqlQuery(@"SELECT * FROM periodos WHERE ""idConsorcio"" = @p0 AND  @p1 > apertura AND (cierre IS NULL OR @p1 < cierre)", idConsorcio, fecha).Single();
            }
        }

        /// <summary>
        /// Returns the in-progress period of each active consortium, ordered by consortium; the
        /// active-id subquery is composed into the same database query.
        /// </summary>
        public IList<periodos> CargarPeriodos(String schema) {
			using (var contexto = Modelo.ObtenerContexto(schema)) {
				var edisActivos = contexto.consorcios.Where(c => c.activo).Select(c => c.CD_CONSORCIO);
				return contexto.periodos.Where(p => edisActivos.Contains(p.idConsorcio) && p.enCurso).OrderBy(p => p.idConsorcio).ToList();
			}
		}

		/// <summary>
		/// Delegates closing to the database function cerrar_periodo and returns the first period
		/// row it yields; First throws if it yields none.
		/// </summary>
		public periodos CerrarPeriodoConsorcio(String schema, int idConsorcio, String idPeriodo, DateTime proximoCorte, int idUsuario) {
			using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema)) {
				var parameters = new Dictionary<string, object>();
				parameters.Add("id_consorcio", idConsorcio);
				parameters.Add("id_periodo", idPeriodo);
				parameters.Add("proximo_corte", proximoCorte);
				parameters.Add("id_usuario", idUsuario);
				return Modelo.EjecutarFuncion<periodos>(contexto, "cerrar_periodo", parameters, true, true, null, false).First();
			}
		}

		/// <summary>
		/// Lists the consortium's periods with the newest code first. The period code serves as
		/// both ID and Nombre, and Activo is true for periods that are not closed.
		/// </summary>
		public IList<ComboItemStr> PeriodosCombos(String schema, int consorcio) {
			using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema)) {
				return Modelo.EjecutarConsulta<ComboItemStr>(contexto,
					@"SELECT periodo AS ""ID"", periodo AS ""Nombre"", NOT cerrado AS ""Activo"" FROM periodos WHERE ""idConsorcio"" = @P_1 ORDER BY periodo DESC;", new object[] {
							consorcio }, true, true).ToList();
			}
		}

        /// <summary>
        /// tipo selects which flags change: 0 changes only ingresoBloqueado, 1 changes only
        /// bloqueado, and any other value changes both. SaveChanges runs only when a flag actually
        /// differs; for example, tipo 0 with bloquear true saves only if ingresoBloqueado was
        /// false. With no period in course, retorno is null and the first flag check throws.
        /// </summary>
        public periodos BloquearMovimientosConsorcio(String schema, int idConsorcio, int tipo, bool bloquear) {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema)) {
                bool guardar = false;
                periodos retorno = contexto.periodos.FirstOrDefault(p => p.idConsorcio == idConsorcio && p.enCurso == true);
                if (tipo != 1 && retorno.ingresoBloqueado != bloquear) {
                    guardar = true;
                    retorno.ingresoBloqueado = bloquear;
                }
                if (tipo != 0 && retorno.bloqueado != bloquear) {
                    guardar = true;
                    retorno.bloqueado = bloquear;
                }
                if (guardar)
                    contexto.SaveChanges();
                return retorno;
            }
        }
        #endregion
    }
}
