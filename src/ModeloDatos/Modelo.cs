using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Transactions;
using Microsoft.Data.Extensions;
using Npgsql;

namespace ModeloDatos
{
    /// <summary>
    /// Data access over the tenant's PostgreSQL schema: contexts, SQL text and stored functions.
    /// Functions are called by name with named arguments, "SELECT * FROM nombre(p := @p, ...)", the
    /// values always bound as parameters. Rows become T by column name (see Materialize).
    /// The flags shared by the helpers:
    /// - cerrarConexion: if the call had to open the context's connection, it closes it again at
    ///   the end; false leaves it open for the next calls on the same context.
    /// - usarTransaccion: the call runs in a transaction of its own, committed after reading (needed
    ///   by functions that return refcursors, or that write); ignored when the context or an ambient
    ///   TransactionScope already has one.
    /// - singleColumn: the function is called as "SELECT nombre(...)", its value in one column;
    ///   singleRow: only the first row is read.
    /// </summary>
    public static partial class Modelo
    {
        /// <summary>Search types of the result sets of EjecutarFuncionConMultiplesResultados.</summary>
        public const string TIPO_BUSQUEDA_TEXTO = "T";
        public const string TIPO_BUSQUEDA_NUMERICO = "N";

        // Composite types that functions return as one column (read with GetFieldValue<T>); each
        // schema has its own copy of the type, resolved by name.
        static Modelo()
        {
            NpgsqlConnection.GlobalTypeMapper.MapComposite<ModeloDatos.Tipos.TAdministracion>("tadministracion");
            NpgsqlConnection.GlobalTypeMapper.MapComposite<ModeloDatos.Tipos.ComboItem>("tcomboitem");
        }

        public static ModeloDatosContext ObtenerContexto(string schema)
        {
            return new ModeloDatosContext(schema);
        }

        /// <summary>
        /// Runs the SQL binding its @placeholders: from an object[] @P_n (or @Pn) takes the n-th
        /// value and other names go by order of appearance; from a dictionary or object, by name.
        /// </summary>
        public static IEnumerable<T> EjecutarConsulta<T>(ModeloDatosContext contexto, string sql, object parametros = null, bool cerrarConexion = true, bool usarTransaccion = false)
        {
            var comando = contexto.Database.Connection.CreateCommand();
            comando.CommandText = sql;
            var valores = parametros as object[];
            var nombres = Regex.Matches(sql, @"(?<![@\w])@(\w+)").Cast<Match>().Select(m => m.Groups[1].Value).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            for (int i = 0; i < nombres.Count; i++)
            {
                if (valores != null)
                {
                    var numero = Regex.Match(nombres[i], @"^P_?(\d+)$", RegexOptions.IgnoreCase);
                    var indice = numero.Success ? int.Parse(numero.Groups[1].Value) - 1 : i;
                    if (indice < valores.Length)
                        comando.Parameters.Add(new NpgsqlParameter(nombres[i], valores[indice] ?? DBNull.Value));
                }
                else
                {
                    foreach (var par in Pares(parametros).Where(p => string.Equals(p.Key.TrimStart('@'), nombres[i], StringComparison.OrdinalIgnoreCase)).Take(1))
                        comando.Parameters.Add(new NpgsqlParameter(nombres[i], par.Value ?? DBNull.Value));
                }
            }
            return Ejecutar(contexto, comando, cerrarConexion, usarTransaccion, r => r.Materialize<T>()).GetAwaiter().GetResult();
        }

        public static T EjecutarSqlEscalar<T>(ModeloDatosContext contexto, string sql, object parametros = null, bool cerrarConexion = true, bool usarTransaccion = false)
        {
            return EjecutarConsulta<T>(contexto, sql, parametros, cerrarConexion, usarTransaccion).FirstOrDefault();
        }

        /// <summary>
        /// Calls a function with the named arguments of parametros (a dictionary, or the properties of
        /// an object; a leading '@' of a name is dropped) and returns its rows as T, or as the
        /// materializer makes them.
        /// </summary>
        public static IEnumerable<T> EjecutarFuncion<T>(this ModeloDatosContext contexto, string nombre, object parametros = null, bool cerrarConexion = true, bool usarTransaccion = false,
            Materializer<T> materializer = null, bool singleColumn = false, bool singleRow = false)
        {
            return EjecutarFuncionAsync(contexto, nombre, parametros, cerrarConexion, usarTransaccion, materializer, singleColumn, singleRow).GetAwaiter().GetResult();
        }

        public static async Task<IEnumerable<T>> EjecutarFuncionAsync<T>(ModeloDatosContext contexto, string nombre, object parametros = null, bool cerrarConexion = true, bool usarTransaccion = false,
            Materializer<T> materializer = null, bool singleColumn = false, bool singleRow = false)
        {
            var comando = contexto.Database.Connection.CreateCommand();
            foreach (var par in Pares(parametros))
                comando.Parameters.Add(new NpgsqlParameter(par.Key.TrimStart('@'), par.Value ?? DBNull.Value));
            comando.CommandText = LlamadaFuncion(nombre, comando.Parameters, singleColumn);
            return await Ejecutar(contexto, comando, cerrarConexion, usarTransaccion, r =>
            {
                var filas = materializer != null ? materializer.Materialize(r) : r.Materialize<T>();
                return singleRow ? filas.Take(1) : filas;
            }).ConfigureAwait(false);
        }

        /// <summary>The first column of the function's first row.</summary>
        public static T EjecutarFuncionEscalar<T>(this ModeloDatosContext contexto, string nombre, object parametros = null, bool cerrarConexion = true, bool usarTransaccion = false)
        {
            return EjecutarFuncion<T>(contexto, nombre, parametros, cerrarConexion, usarTransaccion, null, false, true).FirstOrDefault();
        }

        /// <summary>
        /// One result set per entry of resultados, each a list of rows as dictionaries: the function
        /// is called once per entry, in one transaction, with the given arguments plus oid_tabla
        /// (text) and tipo (a TIPO_BUSQUEDA_*). An entry gives them as {"OID_TABLA": x, "tipo": t}
        /// or, shorter, as {x: t}.
        /// </summary>
        public static async Task<IList<IList<IDictionary<string, object>>>> EjecutarFuncionConMultiplesResultados(ModeloDatosContext contexto, string nombre, object parametros,
            IEnumerable<IDictionary<string, object>> resultados)
        {
            var conexion = contexto.Database.Connection;
            var abierta = conexion.State == ConnectionState.Open;
            if (!abierta)
                await conexion.OpenAsync().ConfigureAwait(false);
            try
            {
                using (var transaccion = conexion.BeginTransaction())
                {
                    var conjuntos = new List<IList<IDictionary<string, object>>>();
                    foreach (var resultado in resultados)
                    {
                        var especificacion = resultado.ContainsKey("OID_TABLA") ? new KeyValuePair<string, object>(Convert.ToString(resultado["OID_TABLA"]), resultado["tipo"]) : resultado.First();
                        var argumentos = Pares(parametros).ToDictionary(p => p.Key, p => p.Value);
                        argumentos["oid_tabla"] = especificacion.Key;
                        argumentos["tipo"] = especificacion.Value;
                        conjuntos.Add((await EjecutarFuncionAsync<IDictionary<string, object>>(contexto, nombre, argumentos).ConfigureAwait(false)).ToList());
                    }
                    transaccion.Commit();
                    return conjuntos;
                }
            }
            finally
            {
                if (!abierta)
                    conexion.Close();
            }
        }

        public static DbCommand CreateStoreCommand(ModeloDatosContext contexto, string nombre, CommandType tipo)
        {
            var comando = contexto.Database.Connection.CreateCommand();
            comando.CommandText = nombre;
            comando.CommandType = tipo;
            return comando;
        }

        /// <summary>
        /// Runs the command (a function named by CreateStoreCommand is called with its parameters by
        /// name). A function returning refcursors gives their rows as consecutive result sets.
        /// The result sets are read in full before returning, so a caller may commit its
        /// transaction while it still holds the reader.
        /// </summary>
        public static async Task<DbDataReader> EjecutarReader(DbCommand comando, DbConnection conexion, DbTransaction transaccion)
        {
            comando.Connection = conexion;
            comando.Transaction = transaccion;
            if (comando.CommandType == CommandType.StoredProcedure)
            {
                comando.CommandText = LlamadaFuncion(comando.CommandText, comando.Parameters, false);
                comando.CommandType = CommandType.Text;
            }
            var tablas = new List<DataTable>();
            using (var reader = await Leer(comando).ConfigureAwait(false))
                do
                {
                    var tabla = new DataTable();
                    for (int i = 0; i < reader.FieldCount; i++)
                        tabla.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                    var valores = new object[reader.FieldCount];
                    while (await reader.ReadAsync().ConfigureAwait(false))
                    {
                        reader.GetValues(valores);
                        tabla.Rows.Add(valores);
                    }
                    tablas.Add(tabla);
                } while (await reader.NextResultAsync().ConfigureAwait(false));
            return new DataTableReader(tablas.ToArray());
        }

        /// <summary>Attaches the entity to its set marked as modified, so SaveChanges updates every column.</summary>
        public static void AttachAsModified<T>(this DbSet<T> conjunto, T entidad) where T : class
        {
            conjunto.Attach(entidad);
            ModeloDatosContext.DeConjunto(conjunto).Entry(entidad).State = EntityState.Modified;
        }

        private static IEnumerable<KeyValuePair<string, object>> Pares(object parametros)
        {
            if (parametros == null)
                return Enumerable.Empty<KeyValuePair<string, object>>();
            return parametros as IEnumerable<KeyValuePair<string, object>>
                ?? parametros.GetType().GetProperties().Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(parametros)));
        }

        // Names are written into the SQL, so only plain identifiers are taken.
        private static string LlamadaFuncion(string nombre, DbParameterCollection parametros, bool singleColumn)
        {
            var nombres = new[] { nombre }.Concat(parametros.Cast<DbParameter>().Select(p => p.ParameterName));
            if (nombres.Any(n => !Regex.IsMatch(n, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$")))
                throw new ArgumentException("Nombre de función o parámetro no válido: " + nombre);
            var argumentos = parametros.Cast<DbParameter>().Select(p => p.ParameterName + " := @" + p.ParameterName);
            return (singleColumn ? "SELECT " : "SELECT * FROM ") + nombre + "(" + string.Join(", ", argumentos) + ")";
        }

        private static async Task<List<T>> Ejecutar<T>(ModeloDatosContext contexto, DbCommand comando, bool cerrarConexion, bool usarTransaccion, Func<DbDataReader, IEnumerable<T>> leer)
        {
            var conexion = contexto.Database.Connection;
            var abierta = conexion.State == ConnectionState.Open;
            if (!abierta)
                await conexion.OpenAsync().ConfigureAwait(false);
            try
            {
                DbTransaction propia = null;
                if (usarTransaccion && Transaction.Current == null)
                {
                    // A transaction already open on the connection (the context's) throws here;
                    // the command then runs in that one.
                    try { propia = conexion.BeginTransaction(); }
                    catch (InvalidOperationException) { }
                }
                using (propia)
                {
                    comando.Connection = conexion;
                    comando.Transaction = propia;
                    List<T> filas;
                    using (var reader = await Leer(comando).ConfigureAwait(false))
                        filas = leer(reader).ToList();
                    propia?.Commit();
                    return filas;
                }
            }
            finally
            {
                if (!abierta && cerrarConexion)
                    conexion.Close();
            }
        }

        // A result of refcursors is replaced by the rows of each cursor, one result set per cursor.
        private static async Task<DbDataReader> Leer(DbCommand comando)
        {
            var reader = await comando.ExecuteReaderAsync().ConfigureAwait(false);
            if (reader.FieldCount != 1 || reader.GetDataTypeName(0) != "refcursor")
                return reader;
            var fetch = new StringBuilder();
            using (reader)
                while (await reader.ReadAsync().ConfigureAwait(false))
                    fetch.Append("FETCH ALL IN \"").Append(reader.GetString(0).Replace("\"", "\"\"")).Append("\";");
            var cursores = comando.Connection.CreateCommand();
            cursores.Transaction = comando.Transaction;
            cursores.CommandText = fetch.ToString();
            return await cursores.ExecuteReaderAsync().ConfigureAwait(false);
        }
    }
}
