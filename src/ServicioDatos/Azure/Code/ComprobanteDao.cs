using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Data.Extensions;
using ServicioDatos.Azure.Code;

namespace AdministracionGlobalAccesoADatos.Dao.Impl
{
    /// <summary>
    /// Consultas de comprobantes sobre el esquema de una administración
    /// </summary>
    public class ComprobanteDao
    {
        private readonly string schema;

        public ComprobanteDao(string schema)
        {
            this.schema = schema;
        }

        /// <summary>
        /// Corre la consulta en una conexión propia sobre el esquema y devuelve cada fila como columna -> valor (NULL da null)
        /// </summary>
        public async Task<List<Dictionary<string, object>>> ObtenerRegistrosJson(string query)
        {
            var registros = new List<Dictionary<string, object>>();
            using (var cmd = new CommandHelper(schema, TipoBase.Consorcio).GetCommand())
            {
                await cmd.Connection.OpenAsync();
                cmd.CommandText = query;
                using (var reader = await cmd.ExecuteReaderAsync())
                {
                    while (await reader.ReadAsync())
                        registros.Add(new Dictionary<string, object>(reader.ToIDictionary()));
                }
            }
            return registros;
        }
    }
}
