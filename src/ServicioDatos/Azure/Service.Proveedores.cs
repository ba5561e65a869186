using ModeloDatos;
using ModeloDatos.Tipos;
using System;
using System.Collections.Generic;
using System.Linq;
namespace ServicioDatos.Azure;

public partial class Service
{
	/// <summary>
	/// A null valor is sent as an empty string.
	/// </summary>
	public IList<ProveedorListado> ListadoProveedores(string schema, int criterio, string valor, bool incluirInactivos)
	{
		using (var db = Modelo.ObtenerContexto(schema))
		{
			var parametros = new Dictionary<string, object>()
			{
				{ "criterio", criterio },
				{ "valor", (valor ?? "") },
				{ "incluir_inactivos", incluirInactivos }
			};
			return Modelo.EjecutarFuncion<ProveedorListado>(db, "listado_proveedores", parametros, true, false).ToList();
		}
	}

	public IList<ComboItem> ProveedoresCombo(string schema, bool mostrarTodos)
	{
		using (var db = Modelo.ObtenerContexto(schema))
		{
			// Inactive suppliers stay in the list; Activo is true only when the state is "V".
			var proveedores = db.proveed.OrderBy(proveedor => proveedor.DS_PROVEED_NOMBRE).Select(proveedor => new ComboItem()
			{
				Activo = (proveedor.CD_PROVEED_ESTADO == "V"),
				ID = proveedor.CD_PROVEEDOR,
				Nombre = proveedor.DS_PROVEED_NOMBRE
			}).ToList();
			if (mostrarTodos)
			{
				// The entry is inserted after sorting, so it stays first.
				proveedores.Insert(0, new ComboItem()
				{
					Activo = true,
					ID = -1,
					Nombre = "[Todos]"
				});
			}
			return proveedores;
		}
	}

	public IList<ComboItem> ProveedoresComboConceptos(string schema, bool mostrarTodos)
	{
		using (var db = Modelo.ObtenerContexto(schema))
		{
			// The administration is the one whose nombreDb equals the schema name.
			var idAdministracion = db.administraciones.FirstOrDefault(a => a.nombreDb == schema).id;
			var empleados = db.empleados.Where(e => e.id_administracion == idAdministracion && e.activo);

			// Both join keys are the administration id, so every supplier pairs with every active
			// employee of this administration. The Where then keeps only suppliers flagged as
			// employees that an active employee points to through id_proveedor.
			var proveedores = db.proveed.Join(empleados, proveedor => idAdministracion, emp => emp.id_administracion, (proveedor, emp) => new { proveedor, emp })
				.Where(par => par.proveedor.es_empleado && par.emp != null && par.emp.id_proveedor == par.proveedor.CD_PROVEEDOR)
				.OrderBy(par => par.proveedor.DS_PROVEED_NOMBRE)
				.Select(par => new ComboItem()
				{
					Activo = true,
					ID = par.proveedor.CD_PROVEEDOR,
					Nombre = par.proveedor.DS_PROVEED_NOMBRE
				}).ToList();

			if (mostrarTodos)
			{
				proveedores.Insert(0, new ComboItem()
				{
					Activo = true,
					ID = -1,
					Nombre = "[Todos]"
				});
			}
			return proveedores;
		}
	}

	public IList<TEstadoCuentaProveedor> EstadoCuentaProveedor(string schema, int idProveedor,DateTime fechaDesde,DateTime fechaHasta)
	{
		using (var db = Modelo.ObtenerContexto(schema))
		{
			// hasta is sent as the day after fechaHasta, so 31 March becomes 1 April. anulado is
			// always false.
			var parametros = new Dictionary<string, object>()
			{
				{ "proveedor", idProveedor },
				{ "anulado", false },
				{ "desde", fechaDesde },
				{ "hasta", fechaHasta.AddDays(1) }
			};
			return Modelo.EjecutarFuncion<TEstadoCuentaProveedor>(db, "estado_cuenta_proveedor", parametros, true, false).ToList();
		}
	}

	public decimal SaldoAnteriorProveedor(string schema, int idProveedor, DateTime fechaDesde)
	{
		using (var db = Modelo.ObtenerContexto(schema))
		{
			var parametros = new Dictionary<string, object>()
			{
				{ "proveedor", idProveedor },
				{ "fecha", fechaDesde }
			};
			return Modelo.EjecutarFuncionEscalar<decimal>(db, "SaldoAnteriorProveedor", parametros, true, false);
		}
	}

	public IList<ModeloDatos.proveed> ObtenerProveedores(string schema)
	{
		using (var db = Modelo.ObtenerContexto(schema))
		{
			return db.proveed.OrderBy(prov => prov.DS_PROVEED_NOMBRE).ToList();
		}
	}

	public ModeloDatos.proveed CargarProveedor(string schema, int idProveedor)
	{
		using (var db = Modelo.ObtenerContexto(schema))
		{
			// @P_1 is filled from the object array. Single throws unless exactly one row matches.
			const string sql = @"SELECT * FROM proveed WHERE ""CD_PROVEEDOR"" = @P_1;";
			return Modelo.EjecutarConsulta<ModeloDatos.proveed>(db, sql, new object[] { idProveedor }).Single();
		}
	}

	public ModeloDatos.proveed CargarProveedorPorCuit(string schema, string cuit)
	{
		using (var db = Modelo.ObtenerContexto(schema))
		{
			// Hyphens are removed on both sides, so "20-12345678-9" matches "20123456789". Returns
			// the first match, or null if none.
			return db.proveed.FirstOrDefault(p => p.DS_PROVEED_CUIT.Replace("-", "") == cuit.Replace("-",""));
		}
	}

	/// <summary>
	/// Returns the supplier id, or 0 when the save is refused. A save is refused when another
	/// supplier has the same name, compared after trimming and ignoring case. It is also refused
	/// when the supplier is set to "A" while its balance at the current time is not zero.
	/// </summary>
	public int GuardarProveedor(string schema, ModeloDatos.proveed proveedor, ModeloDatos.empleados empleado, IList<ModeloDatos.telefonos> telefonos)
	{
		if (proveedor.CD_PROVEEDOR == -1)
		{
			// After this change, the lookup below finds no row with id 0, so the supplier is
			// inserted as new.
			proveedor.CD_PROVEEDOR = 0;
		}

		using (var db = Modelo.ObtenerContexto(schema))
		using (var transaction = db.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
		{
			if (db.proveed.FirstOrDefault(p => p.CD_PROVEEDOR == proveedor.CD_PROVEEDOR) == null)
			{
				if (db.proveed.Any(n => n.DS_PROVEED_NOMBRE.ToLower().Trim() == proveedor.DS_PROVEED_NOMBRE.ToLower().Trim()))
				{
					return 0;
				}

				db.proveed.Add(proveedor);
				// Saving here lets CD_PROVEEDOR, read back from the entity, link the phones and
				// the employee.
				db.SaveChanges();
				if (telefonos != null)
				{
					foreach (var t in telefonos)
					{
						// Phone rows hold their owner's id in id.
						t.id = proveedor.CD_PROVEEDOR;
						db.telefonos.Add(t);
					}
				}

				if (empleado != null)
				{
					empleado.id_proveedor = proveedor.CD_PROVEEDOR;
					empleado.activo = true;
					db.empleados.Add(empleado);
				}
			}
			else
			{
				if (db.proveed.Any(n => n.DS_PROVEED_NOMBRE.ToLower().Trim() == proveedor.DS_PROVEED_NOMBRE.ToLower().Trim()
					&& n.CD_PROVEEDOR != proveedor.CD_PROVEEDOR))
				{
					return 0;
				}

				// The balance is read up to now in a separate context, and a nonzero balance
				// blocks state "A".
				if (proveedor.CD_PROVEED_ESTADO == "A" && SaldoAnteriorProveedor(schema, proveedor.CD_PROVEEDOR, DateTime.Now) != 0)
				{
					return 0;
				}

				// Copies the incoming values onto the tracked stored row.
				db.Entry(db.proveed.SingleOrDefault(p => p.CD_PROVEEDOR == proveedor.CD_PROVEEDOR)).CurrentValues.SetValues(proveedor);
				var telefVarios = db.telefonos.Where(t => t.id == proveedor.CD_PROVEEDOR);
				foreach (var _viejo in telefVarios)
				{
					// Stored phones that match no incoming phone on id, numero and tipo are
					// deleted. A null list deletes none.
					if (telefonos != null && telefonos.Count(t => (t.id == _viejo.id && t.numero == _viejo.numero && t.tipo == _viejo.tipo)) == 0)
					{
						db.telefonos.Remove(_viejo);
					}
				}

				if (telefonos != null)
				{
					foreach (var _tel in telefonos)
					{
						// telefVarios is a query, so this Count checks the stored phones. An
						// incoming phone equal to a stored one is skipped, and any other phone is
						// added.
						if (telefVarios.Count(t => (t.id == _tel.id && t.numero == _tel.numero && t.tipo == _tel.tipo)) == 0)
						{
							// Si no existía el telefono, lo agrega como nuevo
							_tel.id = proveedor.CD_PROVEEDOR;
							db.telefonos.Add(_tel);
						}
					}
				}

				var idAdmin = db.administraciones.FirstOrDefault(a => a.nombreDb == schema).id;
				// The employee row is looked up by supplier and administration. An existing row
				// takes the incoming values; otherwise the incoming employee is added as given.
				var emple = db.empleados.FirstOrDefault(e => e.id_proveedor == proveedor.CD_PROVEEDOR && e.id_administracion == idAdmin);
				if (emple != null && empleado != null)
				{
					db.Entry(emple).CurrentValues.SetValues(empleado);
				}
				else if (empleado != null)
				{
					db.empleados.Add(empleado);
				}
			}

			// All pending changes from either branch are written, and then the transaction is
			// committed.
			db.SaveChanges();
			transaction.Commit();
			return proveedor.CD_PROVEEDOR;
		}
	}
}
