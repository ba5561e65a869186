using System;
using System.Collections.Generic;
using System.Linq;
using ModeloDatos;



namespace ServicioDatos.Azure
{
	using Tipos = ModeloDatos.Tipos;
	public partial class Service : IService
	{
        public IList<ModeloDatos.Tipos.ComboItem> ObtenerConsorciosParaExpensas(string schema, bool mostrarTodos, bool mostrarExpensaGenerada)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var consorcios = contexto.consorcios;
                // When mostrarExpensaGenerada is false, a consorcio stays in the list only if it
                // has an in-course period whose expensa is not yet generated, or if any
                // liquida_grupo_periodos row in its highest ID_PERIODO has a VL_LIQUIDA that is
                // null or zero. The whole condition is composed into one query and only runs at
                // ToList.
                var consorciosFiltrados = from con in consorcios
                          where (con.activo == true
                                 && con.CD_CONSORCIO > 0
                                 && (mostrarExpensaGenerada ? true :
                                     (
                                     contexto.periodos.Count(p => p.idConsorcio == con.CD_CONSORCIO && p.enCurso == true && p.expensaGenerada == false) > 0 ||
                                     contexto.liquida_grupo_periodos.Count(l => l.CD_CONSORCIO == con.CD_CONSORCIO && (l.VL_LIQUIDA ?? 0) == 0 &&
                                                        l.ID_PERIODO == contexto.liquida_grupo_periodos.Where(q=>q.CD_CONSORCIO==con.CD_CONSORCIO).Max(q => q.ID_PERIODO))>0)
                                     ))
                          select con;

                // ToList runs the query here, while the context is still open.
                var consorciosTodos = consorciosFiltrados
                    .OrderBy(con => con.CD_CONSORCIO)
                    .Select(con => new ModeloDatos.Tipos.ComboItem { ID = con.CD_CONSORCIO, Nombre = con.DS_CONSORCIO_NOMBRE })
                    .ToList();

                foreach (ModeloDatos.Tipos.ComboItem c in consorciosTodos)
                {
                   // For example, ID 12 with Nombre "Torre" becomes "12 - Torre".
                   c.Nombre = c.ID.ToString()+ " - " +c.Nombre; 
                }

                if (mostrarTodos)
                {
                    // The entry is inserted after the prefix loop, so its name is not prefixed. It
                    // is always at index 0.
                    consorciosTodos.Insert(0, new ModeloDatos.Tipos.ComboItem { ID = -1, Nombre = "[Todos]" });
                }

                return consorciosTodos;
            }
        }

        /// <summary>
        /// Returns null when an insert is requested but the code already exists, and true after a
        /// successful save.
        /// </summary>
        public bool? GuardarConsorcioDirecto(string schema, consorcios consorcio, string periodoInicial)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // A non-blank periodoInicial means a new consorcio is created. A blank one means
                // an existing consorcio is updated.
                if (string.IsNullOrWhiteSpace(periodoInicial) == false)
                {
                    var consorcioCheck = contexto.consorcios.SingleOrDefault(c => c.CD_CONSORCIO == consorcio.CD_CONSORCIO);
                    if (consorcioCheck != null)
                    {
                        // Null tells the caller that the code is taken. Nothing is added to the
                        // context.
                        return null;
                    }

                    // The first period opens now and falls due one month later. It takes the
                    // consorcio's PC_INTERES as its interest and id_administrador as its user.
                    var nuevoPeriodo = new periodos
                    {
                        apertura = DateTime.Now,
                        aRecaudar = 0,
                        recaudado = 0,
                        bloqueado = false,
                        cerrado = false,
                        enCurso = true,
                        expensaGenerada = false,
                        idConsorcio = consorcio.CD_CONSORCIO,
                        idUsuario = consorcio.id_administrador,
                        ingresoBloqueado = false,
                        interesGenerado = false,
                        periodo = periodoInicial,
                        vencimiento = DateTime.Now.AddMonths(1),
                        interes = consorcio.PC_INTERES,
                        proximoCorte = DateTime.Now.AddMonths(1),
                    };
                    contexto.periodos.Add(nuevoPeriodo);

                    // Each new consorcio also gets a principal liquidation group "GA" that rounds
                    // to 2 places with type "N".
                    var grupo = new liquida_grupos
                    {
                        id = -1,
                        CD_CONSORCIO = consorcio.CD_CONSORCIO,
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
                        TP_REDONDEO = "N",
                    };
                    contexto.liquida_grupos.Add(grupo);
                    // The period, the group and the consorcio sit in the same context, so the
                    // SaveChanges below commits them together.
                    contexto.consorcios.Add(consorcio);
                }
                else
                {
                    var consorcioGuardar = contexto
                                  .consorcios
                                  .SingleOrDefault(c => c.CD_CONSORCIO == consorcio.CD_CONSORCIO);

                    // SetValues copies the scalar values of the passed consorcio onto the tracked
                    // row, so only changed columns are written.
                    contexto.Entry(consorcioGuardar).CurrentValues.SetValues(consorcio);
                }
                contexto.SaveChanges();

                return true;
            }
        }

        /// <summary>
        /// With mostrarNinguno, rows with id &lt;= 0 are included too. The sindicato name is read
        /// inside the projection, so it becomes part of the same query.
        /// </summary>
        public IList<ListaConvenios> ListadoConvenios(string schema, bool mostrarNinguno)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                return contexto
          .convenios
          .Where(convenio => mostrarNinguno ? true : convenio.id > 0)
               .Select(convenio => new ListaConvenios
               {
                   ID = convenio.id,
                   Nombre = convenio.numero,
                   NombreSindicato = convenio.sindicatos.nombre,
                   Activo = convenio.activo
               })
          .ToList();
            }
        }

        public convenios CargarConvenio(string schema, int id)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Include loads the sindicato in the same query. First throws when no convenio has
                // this id.
                var convenioRetornar = contexto.convenios.Include("sindicatos").First(c => c.id == id);

                if (convenioRetornar?.sindicatos.convenios != null)
                {
                    // Clears the sindicato's back-collection of convenios, so the returned
                    // convenio does not carry its sibling convenios along with it.
                    convenioRetornar.sindicatos.convenios = null;
                }

                return convenioRetornar;
            }
        }

        /// <summary>
        /// An id &lt;= 0 creates a convenio with that id as given. For an existing convenio only
        /// numero and activo are updated, and id_administracion is ignored.
        /// </summary>
        public convenios GuardarConvenio(string schema, int id, string numero, int idSindicato, bool activo, int id_administracion)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // With lazy loading off, navigation properties are not fetched just by accessing
                // them.
                contexto.Configuration.LazyLoadingEnabled = false;
                convenios convenioGuardar;

                if (id <= 0)
                {
                    convenioGuardar = new convenios()
                    {
                        id = id,
                        id_sindicato = idSindicato,
                        numero = numero,
                        activo = activo,
                        id_administracion = id_administracion
                    };
                    contexto.convenios.Add(convenioGuardar);
                }
                else
                {
                    convenioGuardar = contexto
                                       .convenios
                                       .SingleOrDefault(c => c.id == id);
                    convenioGuardar.numero = numero;
                    convenioGuardar.activo = activo;
                }
                // Runs for both insert and update, so an existing convenio can change its
                // sindicato here. First throws for an unknown idSindicato before anything is
                // saved.
                convenioGuardar.sindicatos = contexto.sindicatos.First(s => s.id == idSindicato);
                contexto.SaveChanges();
                // Clears the navigation after the save, so the returned entity holds only its own
                // fields.
                convenioGuardar.sindicatos = null;

                return convenioGuardar;
            }
        }

        /// <summary>
        /// Lists only active convenios, in database order, including rows with id &lt;= 0.
        /// </summary>
        public IList<ModeloDatos.Tipos.ComboItem> ConveniosCombo(string schema)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                return contexto
                                  .convenios
                                  .Where(convenio => convenio.activo == true)
                                       .Select(convenio => new ModeloDatos.Tipos.ComboItem
                                       {
                                           Activo = convenio.activo,
                                           ID = convenio.id,
                                           Nombre = convenio.numero
                                       })
                                  .ToList();
            }
        }

        public IList<convenios> CargarConvenios(string schema)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // This query is enumerated twice, once by the loop and once by ToList, and it runs
                // against the database each time.
                var conveniosCargar = contexto.convenios.Include("sindicatos").Where(c => c.id > 0);
                foreach (var convenio in conveniosCargar)
                {
                    if (convenio?.sindicatos.convenios != null)
                    {
                        convenio.sindicatos.convenios = null;
                    }
                }

                return conveniosCargar.ToList();
            }
        }

        /// <summary>
        /// Returns null when the convenio does not exist or an active relacion still references it,
        /// false when the delete throws, and true once the delete is saved.
        /// </summary>
        public bool? EliminarConvenio(string schema, int id)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var convenio = contexto.convenios.FirstOrDefault(c => c.id == id);

                if (convenio == null)
                {
                    return null;
                }

                // A single active relacion is enough to block the delete.
                if (contexto.relaciones.FirstOrDefault(r => r.id_convenio == id && r.activa) != null)
                {
                    return null;
                }

                try
                {
                    contexto.convenios.Remove(convenio);
                    // Any exception from Remove or SaveChanges is caught below and reported as
                    // false.
                    contexto.SaveChanges();
                }
                catch
                {
                    return false;
                }

                return true;
            }
        }

		/// <summary>
		/// Returns a fixed string without touching the database.
		/// </summary>
		public string Version()
		{
			return "Tito 1.0.0";
		}

		/// <summary>
		/// Always returns "OK" without opening a context.
		/// </summary>
		public string Health()
		{
			return "OK";
		}

		/// <summary>
		/// Same list shape as ObtenerConsorciosParaExpensas but without the period filter.
		/// mostrarAdministracion lowers the bound from &gt; 0 to &gt; -1, which adds the consorcio
		/// with code 0.
		/// </summary>
		public IList<Tipos.ComboItem> ConsorciosCombos(string schema, bool mostrarTodos, bool mostrarAdministracion)
		{
			// Sets the current thread to the invariant culture. The setting stays on that thread
			// after the method returns.
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			List<Tipos.ComboItem> consorciosTodos;

			using (var contexto = Modelo.ObtenerContexto(schema))
			{
				consorciosTodos = contexto
				.consorcios
				.Where(consorcio => consorcio.activo && consorcio.CD_CONSORCIO > (mostrarAdministracion ? -1 : 0))
				.OrderBy(consorcio => consorcio.CD_CONSORCIO)
				.Select(consorcio => new Tipos.ComboItem
				{
					Activo = consorcio.activo,
					ID = consorcio.CD_CONSORCIO,
					Nombre = consorcio.DS_CONSORCIO_NOMBRE
				})
				.ToList();

				foreach (Tipos.ComboItem c in consorciosTodos)
				{
					c.Nombre = c.ID.ToString() + " - " + c.Nombre;
				}
			}

			if (mostrarTodos)
			{
				// Added after the context is disposed, marked active, and, unlike in
				// ObtenerConsorciosParaExpensas, with Activo set.
				consorciosTodos.Insert(0, new Tipos.ComboItem { Activo = true, ID = -1, Nombre = "[Todos]" });
			}

			return consorciosTodos;
		}

        public IList<Tipos.ComboItem> ComboConsorcios(string schema, bool mostrarTodos, bool mostrarAdministracion, bool mostrarInactivos, bool noBloq)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
           
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var listaConsorcios = contexto.EjecutarFuncion<Tipos.ComboItem>("combo_consorcios",
                    new Dictionary<string, object>
                {
                    {"todos", mostrarTodos},
                    {"administracion", mostrarAdministracion},
                    {"inactivos", mostrarInactivos},
                    {"nobloq", noBloq}
                });                
                // ToList loads the rows before the context is disposed.
                return listaConsorcios.ToList();
            }   
         
        }

    }
}
