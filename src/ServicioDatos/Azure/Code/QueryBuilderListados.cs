using System;
using System.Collections.Generic;
using System.Linq;

namespace AdministracionGlobalAccesoADatos.QueryBuilders
{
    /// <summary>
    /// Arma el texto de la consulta de un listado: SELECT columnas FROM tablas joins WHERE condiciones ORDER BY orden.
    /// Las partes se escriben tal como se agregan, en el orden en que se agregan.
    /// </summary>
    public class QueryBuilderListados
    {
        private readonly List<string> columnas = new List<string>();
        private readonly List<string> tablas = new List<string>();
        private readonly List<string> joins = new List<string>();
        private readonly List<string> condiciones = new List<string>();
        private readonly List<string> ordenes = new List<string>();
        private string schema;

        /// <param name="alias">Alias de la tabla principal del listado</param>
        public QueryBuilderListados(string alias)
        {
        }

        /// <summary>
        /// Esquema de las tablas del FROM; los joins se escriben como vienen
        /// </summary>
        public void SetSchema(string schema)
        {
            this.schema = schema;
        }

        /// <summary>
        /// Columna del SELECT; con nombre, sale con ese nombre ("columna AS nombre") salvo que la expresión ya lo diga
        /// </summary>
        public void AgregarColumna(string columna, string nombre = null)
        {
            if (nombre == null || columna.EndsWith(" as " + nombre, StringComparison.OrdinalIgnoreCase))
                columnas.Add(columna);
            else
                columnas.Add(columna + " AS \"" + nombre + "\"");
        }

        /// <summary>
        /// Tabla del FROM, con su alias ("tabla alias")
        /// </summary>
        public void AgregarTabla(string tabla)
        {
            tablas.Add(tabla);
        }

        public void AgregarJoin(string join)
        {
            joins.Add(join);
        }

        /// <summary>
        /// Condición del WHERE; las condiciones se unen con AND. Una vacía no agrega nada
        /// </summary>
        public void AgregarCondicion(string condicion)
        {
            if (!string.IsNullOrWhiteSpace(condicion))
                condiciones.Add(condicion);
        }

        public void AgregarOrden(string orden)
        {
            ordenes.Add(orden);
        }

        public string ObtenerQuery()
        {
            var query = "SELECT " + string.Join(", ", columnas)
                + " FROM " + string.Join(", ", tablas.Select(t => schema != null ? "\"" + schema + "\"." + t : t));
            if (joins.Count > 0)
                query += " " + string.Join(" ", joins);
            if (condiciones.Count > 0)
                query += " WHERE " + string.Join(" AND ", condiciones.Select(c => "(" + c + ")"));
            if (ordenes.Count > 0)
                query += " ORDER BY " + string.Join(", ", ordenes);
            return query;
        }
    }
}
