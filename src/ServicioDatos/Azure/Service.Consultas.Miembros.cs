using System.Collections.Generic;
using System.Data;
using Microsoft.Data.Extensions;

namespace ServicioDatos.Azure
{
    public partial class Service
    {
        /// <summary>
        /// Cada fila de un resultado como columna -> valor (NULL da null), para IDictionaryMaterializer
        /// </summary>
        private static IDictionary<string, object> MaterializeIDictionary(IDataRecord registro)
        {
            return registro.ToIDictionary();
        }
    }
}
