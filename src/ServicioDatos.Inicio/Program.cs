using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServicioDatos.Azure;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.SessionState;

namespace ServicioDatos.Inicio
{
    /// <summary>
    /// Inicio del servicio bajo Mono: hace la parte del host (webHttp con cuerpo Wrapped en JSON,
    /// compatibilidad ASP.NET con sesion, manejador de errores del contrato) sobre HttpListener.
    /// Atiende un pedido por vez.
    /// </summary>
    public class Program
    {
        const string CookieSesion = "ASP.NET_SessionId";

        // Conserva las referencias como ReferencePreservingDataContractFormat, asi los grafos con ciclos se serializan
        static readonly JsonSerializerSettings ajustes = new JsonSerializerSettings
        {
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            DateParseHandling = DateParseHandling.None,
            Converters = { new EnteroConverter() }
        };
        static readonly FieldInfo sistemaConfiguracion = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
        static readonly Dictionary<string, SessionStateItemCollection> sesiones = new Dictionary<string, SessionStateItemCollection>();

        static void Main()
        {
            var puerto = ConfigurationManager.AppSettings["puerto"] ?? "8080";
            Console.WriteLine("Escuchando en http://127.0.0.1:" + puerto + "/");
            Atender(Iniciar(puerto));
        }

        /// <summary>
        /// Escucha en 127.0.0.1 y el puerto dado.
        /// </summary>
        public static HttpListener Iniciar(string puerto)
        {
            // Under Mono the first HttpContext switches the configuration system to ASP.NET's, which
            // outside a web host answers nothing: it is made here, and the application's own is put back.
            var sistema = sistemaConfiguracion.GetValue(null);
            new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
            sistemaConfiguracion.SetValue(null, sistema);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + puerto + "/");
            listener.Start();
            return listener;
        }

        /// <summary>
        /// Atiende los pedidos de a uno mientras el listener escuche.
        /// </summary>
        public static void Atender(HttpListener listener)
        {
            while (listener.IsListening)
            {
                var ctx = listener.GetContext();
                try
                {
                    Atender(ctx);
                }
                catch (Exception ex)
                {
                    // p.ej. el cliente corto la conexion, o Mono ya contesto 411 a un POST sin Content-Length
                    Console.Error.WriteLine(ex.Message);
                }
            }
        }

        static void Atender(HttpListenerContext ctx)
        {
            var ruta = ctx.Request.Url.AbsolutePath;
            if (ruta.StartsWith("/Service.svc", StringComparison.OrdinalIgnoreCase))
                ruta = ruta.Substring("/Service.svc".Length);

            // POST /<Operacion> por nombre; GET por el UriTemplate de su WebGet
            var metodo = ctx.Request.HttpMethod == "POST"
                ? typeof(IService).GetMethods().FirstOrDefault(m => "/" + m.Name == ruta)
                : typeof(IService).GetMethods().FirstOrDefault(m => m.GetCustomAttribute<WebGetAttribute>()?.UriTemplate == ruta);
            if (metodo == null)
            {
                Responder(ctx, 404, "text/plain", "No existe la operacion " + ruta);
                return;
            }

            HttpContext.Current = CrearContextoHttp(ctx);
            try
            {
                string texto;
                using (var lector = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    texto = lector.ReadToEnd();
                // One serializer per call: the ids of preserved references start again at 1
                var serializador = JsonSerializer.Create(ajustes);
                var cuerpo = string.IsNullOrWhiteSpace(texto) ? new JObject() : JsonConvert.DeserializeObject<JObject>(texto, ajustes);

                // Como el estilo Wrapped: cada miembro va al parametro de su nombre; el que falta queda en default(T)
                var argumentos = metodo.GetParameters().Select(p => cuerpo.TryGetValue(p.Name, out var valor)
                    ? Pares(valor, p.ParameterType).ToObject(p.ParameterType, serializador)
                    : (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)).ToArray();

                var resultado = metodo.Invoke(new Service(), argumentos);
                if (resultado is Task tarea)
                {
                    tarea.Wait();
                    resultado = metodo.ReturnType.IsGenericType ? metodo.ReturnType.GetProperty("Result").GetValue(tarea) : null;
                }

                if (metodo.ReturnType == typeof(void) || metodo.ReturnType == typeof(Task))
                    Responder(ctx, 200, "application/json", "");
                else if (ctx.Request.HttpMethod != "POST")
                    Responder(ctx, 200, "application/json", JsonConvert.SerializeObject(resultado, ajustes));
                else
                {
                    var escritor = new StringWriter();
                    using (var json = new JsonTextWriter(escritor))
                    {
                        json.WriteStartObject();
                        json.WritePropertyName(metodo.Name + "Result");
                        serializador.Serialize(json, resultado);
                        json.WriteEndObject();
                    }
                    Responder(ctx, 200, "application/json", escritor.ToString());
                }
            }
            catch (Exception ex)
            {
                while ((ex is TargetInvocationException || ex is AggregateException) && ex.InnerException != null)
                    ex = ex.InnerException;

                // Como WCF, el error pasa a los manejadores del contrato ([ErrorPolicyBehavior])
                foreach (var manejador in typeof(IService).GetCustomAttributes(true).OfType<IErrorHandler>())
                    manejador.HandleError(ex);

                Responder(ctx, 500, "text/plain", ex.Message);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>
        /// Como DataContractJsonSerializer, un diccionario llega como lista de pares {"Key": .., "Value": ..}.
        /// </summary>
        static JToken Pares(JToken valor, Type tipo) =>
            valor is JArray pares && typeof(System.Collections.IDictionary).IsAssignableFrom(tipo)
                ? new JObject(pares.Select(par => new JProperty((string)par["Key"], par["Value"])))
                : valor;

        /// <summary>
        /// Contexto de ASP.NET con la sesion del cliente (una por cookie), como en modo de compatibilidad.
        /// </summary>
        static HttpContext CrearContextoHttp(HttpListenerContext ctx)
        {
            var id = ctx.Request.Cookies[CookieSesion]?.Value;
            if (id == null || !sesiones.ContainsKey(id))
            {
                id = Guid.NewGuid().ToString("N");
                sesiones[id] = new SessionStateItemCollection();
                ctx.Response.AppendCookie(new Cookie(CookieSesion, id, "/"));
            }

            var contexto = new HttpContext(new HttpRequest("", ctx.Request.Url.GetLeftPart(UriPartial.Path), ctx.Request.Url.Query.TrimStart('?')),
                new HttpResponse(TextWriter.Null));
            SessionStateUtility.AddHttpSessionStateToContext(contexto, new HttpSessionStateContainer(id, sesiones[id],
                new HttpStaticObjectsCollection(), 20, false, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            return contexto;
        }

        /// <summary>
        /// Como el lector JSON de WCF, un entero en un miembro de tipo object llega como Int32 si cabe.
        /// </summary>
        class EnteroConverter : JsonConverter
        {
            public override bool CanConvert(Type tipo) => tipo == typeof(object);
            public override bool CanWrite => false;
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
            public override object ReadJson(JsonReader reader, Type tipo, object existente, JsonSerializer serializer)
            {
                var valor = JToken.ReadFrom(reader);
                if (!(valor is JValue primitivo))
                    return valor;
                return primitivo.Value is long entero && entero >= int.MinValue && entero <= int.MaxValue ? (int)entero : primitivo.Value;
            }
        }

        static void Responder(HttpListenerContext ctx, int estado, string tipo, string texto)
        {
            var bytes = Encoding.UTF8.GetBytes(texto);
            ctx.Response.StatusCode = estado;
            ctx.Response.ContentType = tipo + "; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.OutputStream.Close();
        }
    }
}
