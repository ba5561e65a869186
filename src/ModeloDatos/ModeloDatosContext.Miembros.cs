using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;
using System.Runtime.CompilerServices;
using Npgsql;
using Npgsql.EF6;
using ModeloDatos.Tipos;

namespace ModeloDatos
{
    [DbConfigurationType(typeof(NpgsqlConfiguracion))]
    public partial class ModeloDatosContext
    {
        // The context that owns each set, for AttachAsModified.
        private static readonly ConditionalWeakTable<object, ModeloDatosContext> contextos = new ConditionalWeakTable<object, ModeloDatosContext>();

        private static readonly System.Reflection.PropertyInfo[] conjuntos = typeof(ModeloDatosContext).GetProperties()
            .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)).ToArray();

        // Read once: the start reads it before any request.
        private static readonly string cadenaConexion = ConfigurationManager.ConnectionStrings["ModeloDatos"].ConnectionString;

        static ModeloDatosContext()
        {
            Database.SetInitializer<ModeloDatosContext>(null);
        }

        /// <summary>
        /// A context on the PostgreSQL schema given: the connection string "ModeloDatos" of the
        /// application's config with that schema as search path, so unqualified tables are the
        /// schema's. Entities are plain objects (no proxies, no lazy loading): they cross the WCF boundary.
        /// </summary>
        public ModeloDatosContext(string schema)
            : base(new NpgsqlConnection(new NpgsqlConnectionStringBuilder(cadenaConexion) { SearchPath = schema }.ConnectionString), true)
        {
            Configuration.ProxyCreationEnabled = false;
            Configuration.LazyLoadingEnabled = false;
            // A salary concept keeps its schema, so its formula can be read after the context is gone (ValoresVariables).
            ((IObjectContextAdapter)this).ObjectContext.ObjectMaterialized += (o, e) => { if (e.Entity is conceptos_salariales concepto) concepto.Esquema = schema; };
            foreach (var conjunto in conjuntos.Select(p => p.GetValue(this)).Distinct())
                contextos.Add(conjunto, this);
        }

        internal static ModeloDatosContext DeConjunto(object conjunto)
        {
            return contextos.TryGetValue(conjunto, out var contexto) ? contexto : null;
        }

        /// <summary>
        /// The building's units for a combo, by id; "[Todas]" (id "00-000") goes first when
        /// mostrarTodas, then "[Ninguna]" (id "") when mostrarNinguna.
        /// </summary>
        public List<ComboItemStr> UnidadesCombos(int idConsorcio, bool mostrarTodas, bool mostrarNinguna)
        {
            var combos = unidades.Where(u => u.CD_CONSORCIO == idConsorcio).OrderBy(u => u.ID_UNIDAD)
                .Select(u => new ComboItemStr { ID = u.ID_UNIDAD, Nombre = u.ID_UNIDAD + " - " + (u.DS_LIQUIDACION_NOMBRE ?? ""), Activo = true })
                .ToList();
            if (mostrarNinguna)
                combos.Insert(0, new ComboItemStr { ID = "", Nombre = "[Ninguna]", Activo = true });
            if (mostrarTodas)
                combos.Insert(0, new ComboItemStr { ID = "00-000", Nombre = "[Todas]", Activo = true });
            return combos;
        }

        /// <summary>The billing concepts of the building that are not annulled: the subrubros of its unit vouchers.</summary>
        public IQueryable<conceptosfacturacion> CargarSubrubrosConsorcio(int idConsorcio)
        {
            return conceptosfacturacion.Where(c => c.idconsorcio == idConsorcio && c.anulado != true).OrderBy(c => c.codigo);
        }

        /// <summary>
        /// The building's expenses between two dates, from select_egresos_periodo with no period
        /// (empty), movement type 1 sorted by date, and the user given (-1 for all).
        /// </summary>
        public List<TSelectEgresosPeriodo> TEGRESOSPERIODOSELECT(DateTime desde, DateTime hasta, long idConsorcio, int? idUsuario)
        {
            return this.EjecutarFuncion<TSelectEgresosPeriodo>("select_egresos_periodo", new Dictionary<string, object>
            {
                { "paramPeriodo", "" }, { "fechaDesde", desde.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) }, { "fechaHasta", hasta.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) },
                { "cdValor", "" }, { "tipoMov", 1 }, { "paramSort", "fecha" }, { "origenMov", "" }, { "idUsuario", idUsuario ?? -1 }, { "idConsorcio", (int)idConsorcio }
            }).ToList();
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Table names are the class names.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }
    }
}
