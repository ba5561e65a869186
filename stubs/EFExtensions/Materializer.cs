// Stand-in for the EFExtensions library (namespaces Microsoft.Data.Extensions and EFExtensions),
// which NuGet does not serve here: only the members the service calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Data.Extensions;

namespace Microsoft.Data.Extensions
{
    /// <summary>
    /// Turns each row of a reader's current result set into a T with the given mapping.
    /// </summary>
    public class Materializer<T>
    {
        private readonly Func<IDataRecord, T> mapeo;

        public Materializer(Expression<Func<IDataRecord, T>> mapeo)
        {
            this.mapeo = mapeo.Compile();
        }

        public IEnumerable<T> Materialize(IDataReader reader)
        {
            return reader.Materialize(mapeo);
        }
    }

    public static class Materializer
    {
        public static Materializer<T> CreateSpecification<T>(Func<IDataRecord, T> mapeo)
        {
            return new Materializer<T>(r => mapeo(r));
        }
    }

    public static class MaterializerExtensions
    {
        /// <summary>
        /// Rows of the current result set as T: a scalar T takes the first column, IDictionary a
        /// dictionary per row, any other T gets each column in the public settable property of the
        /// same name (case-insensitive); DBNull gives the default value, numbers are converted.
        /// </summary>
        public static IEnumerable<T> Materialize<T>(this IDataReader reader)
        {
            var tipo = typeof(T);
            if (EsEscalar(tipo))
                return reader.Materialize(r => (T)Convertir(r.GetValue(0), tipo));
            if (tipo.IsAssignableFrom(typeof(Dictionary<string, object>)))
                return reader.Materialize(r => (T)(object)r.ToIDictionary());

            var publicas = tipo.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var propiedades = Enumerable.Range(0, reader.FieldCount)
                .Select(i => publicas.FirstOrDefault(p => p.Name == reader.GetName(i))
                    ?? publicas.FirstOrDefault(p => string.Equals(p.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase)))
                .ToArray();
            return reader.Materialize(r =>
            {
                var item = (T)Activator.CreateInstance(tipo, true);
                for (int i = 0; i < propiedades.Length; i++)
                {
                    var p = propiedades[i];
                    if (p != null && p.CanWrite)
                        p.SetValue(item, Convertir(r.GetValue(i), p.PropertyType));
                }
                return item;
            });
        }

        public static IEnumerable<T> Materialize<T>(this IDataReader reader, Func<IDataRecord, T> mapeo)
        {
            while (reader.Read())
                yield return mapeo(reader);
        }

        public static IDictionary<string, object> ToIDictionary(this IDataRecord registro)
        {
            var fila = new Dictionary<string, object>();
            for (int i = 0; i < registro.FieldCount; i++)
                fila[registro.GetName(i)] = registro.IsDBNull(i) ? null : registro.GetValue(i);
            return fila;
        }

        /// <summary>
        /// Each item as a dictionary: dictionaries stay as they are, other objects give their
        /// public scalar properties.
        /// </summary>
        public static async Task<List<IDictionary<string, object>>> MaterializeAsync<T>(this IEnumerable<T> origen)
        {
            var items = origen is IDbAsyncEnumerable<T> ? await ((IQueryable<T>)origen).ToListAsync().ConfigureAwait(false) : origen.ToList();
            return items.Select(item => item as IDictionary<string, object> ?? item.GetType().GetProperties()
                    .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && EsEscalar(p.PropertyType))
                    .ToDictionary(p => p.Name, p => p.GetValue(item)))
                .ToList();
        }

        internal static bool EsEscalar(Type tipo)
        {
            tipo = Nullable.GetUnderlyingType(tipo) ?? tipo;
            return Type.GetTypeCode(tipo) != TypeCode.Object || tipo.IsArray || tipo == typeof(object)
                || tipo == typeof(Guid) || tipo == typeof(TimeSpan) || tipo == typeof(DateTimeOffset);
        }

        internal static object Convertir(object valor, Type tipo)
        {
            if (valor == null || valor is DBNull)
                return tipo.IsValueType ? Activator.CreateInstance(tipo) : null;
            if (tipo.IsInstanceOfType(valor))
                return valor;
            var destino = Nullable.GetUnderlyingType(tipo) ?? tipo;
            if (destino.IsEnum)
                return Enum.ToObject(destino, Convert.ChangeType(valor, Enum.GetUnderlyingType(destino), CultureInfo.InvariantCulture));
            return Convert.ChangeType(valor, destino, CultureInfo.InvariantCulture);
        }
    }
}

namespace EFExtensions
{
    public static class ExtensionesEF
    {
        /// <summary>Reads every row of the reader as a dictionary, then closes the reader.</summary>
        public static async Task<List<IDictionary<string, object>>> QueryAsync(this DbConnection conexion, DbDataReader reader)
        {
            var filas = new List<IDictionary<string, object>>();
            using (reader)
                while (await reader.ReadAsync().ConfigureAwait(false))
                    filas.Add(reader.ToIDictionary());
            return filas;
        }

        /// <summary>The row's value as T (a missing key or null gives the default value).</summary>
        public static T Field<T>(this IDictionary<string, object> fila, string nombre)
        {
            return (T)MaterializerExtensions.Convertir(fila.TryGetValue(nombre, out var valor) ? valor : null, typeof(T));
        }

        /// <summary>
        /// Each row as a FilaConsulta: enumerating it gives its column/value pairs, move and line
        /// are its columns of those names and Tuple the rest of its columns.
        /// </summary>
        public static IEnumerable<FilaConsulta> ToDynamic(this IEnumerable<dynamic> filas)
        {
            return filas.Select(f => new FilaConsulta((IDictionary<string, object>)(object)f)).ToList();
        }
    }

    public class FilaConsulta : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly IDictionary<string, object> fila;

        public FilaConsulta(IDictionary<string, object> fila)
        {
            this.fila = fila;
        }

        public IEnumerable<KeyValuePair<string, object>> Tuple => fila.Where(c => c.Key != "move" && c.Key != "line");

        public ValorConsulta move => new ValorConsulta(fila["move"]);

        public ValorConsulta line => new ValorConsulta(fila["line"]);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => fila.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A column value that the callers read both as text and as a number.</summary>
    public struct ValorConsulta
    {
        private readonly object valor;

        public ValorConsulta(object valor)
        {
            this.valor = valor;
        }

        public static implicit operator string(ValorConsulta v) => Convert.ToString(v.valor, CultureInfo.InvariantCulture);

        public static implicit operator int(ValorConsulta v) => Convert.ToInt32(v.valor, CultureInfo.InvariantCulture);

        public override string ToString() => this;
    }
}
