using Newtonsoft.Json;

namespace ModeloDatos.Util
{
    // Extra data that an entity keeps as JSON in its Data column: null or blank Data reads as null.
    public static class DatosJson
    {
        public static T Leer<T>(string data) where T : class
        {
            return string.IsNullOrWhiteSpace(data) ? null : JsonConvert.DeserializeObject<T>(data);
        }

        public static string Escribir(object valor)
        {
            return valor == null ? null : JsonConvert.SerializeObject(valor);
        }
    }
}
