using System.Collections.Generic;

namespace System.Ext
{
    public static class ExtensionesColecciones
    {
        /// <summary>Adds the pair unless the key is already there; true when added.</summary>
        public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> diccionario, TKey clave, TValue valor)
        {
            if (diccionario.ContainsKey(clave))
                return false;
            diccionario.Add(clave, valor);
            return true;
        }
    }
}
