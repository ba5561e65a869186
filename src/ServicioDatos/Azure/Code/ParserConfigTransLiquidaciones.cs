using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace ServicioDatos.Azure.Code
{
    /// <summary>
    /// Parsers de los registros que devuelven las funciones de liquidaciones
    /// </summary>
    public static class ParserConfigTransLiquidaciones
    {
        /// <summary>
        /// Devuelve una función que crea un T por registro y copia cada columna en la propiedad del
        /// mismo nombre (sin distinguir mayúsculas). Las columnas sin propiedad y los nulos se saltean.
        /// </summary>
        public static Func<IDataRecord, T> GetDataRecordParserDict<T>()
        {
            // Las propiedades se buscan una vez, acá; la función solo las asigna
            var propiedades = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var propiedad in typeof(T).GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
                propiedades[propiedad.Name] = propiedad;

            return registro =>
            {
                var item = Activator.CreateInstance<T>();
                for (int i = 0; i < registro.FieldCount; i++)
                {
                    PropertyInfo propiedad;
                    if (registro.IsDBNull(i) || !propiedades.TryGetValue(registro.GetName(i), out propiedad))
                        continue;
                    var valor = registro.GetValue(i);
                    var tipo = Nullable.GetUnderlyingType(propiedad.PropertyType) ?? propiedad.PropertyType;
                    propiedad.SetValue(item, tipo.IsInstanceOfType(valor) ? valor : Convert.ChangeType(valor, tipo));
                }
                return item;
            };
        }
    }
}
