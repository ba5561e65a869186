using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace ServicioDatos.Azure.Code
{
    /// <summary>
    /// Extensiones de las consultas de LINQ del servicio
    /// </summary>
    public static class ExtensionesConsultas
    {
        /// <summary>
        /// Filtra los elementos cuya clave está entre los valores dados; EF lo traduce a un IN (...)
        /// </summary>
        public static IQueryable<T> WhereIn<T, TKey>(this IQueryable<T> consulta, Expression<Func<T, TKey>> clave, IEnumerable<TKey> valores)
        {
            // x => valores.Contains(clave(x))
            var contiene = Expression.Call(typeof(Enumerable), "Contains", new[] { typeof(TKey) }, Expression.Constant(valores.ToList()), clave.Body);
            return consulta.Where(Expression.Lambda<Func<T, bool>>(contiene, clave.Parameters));
        }
    }
}
