using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace ServicioDatos.Tests
{
    /// <summary>
    /// Calls the service through the start (ServicioDatos.Inicio), as a client would, on a schema of its own
    /// created from db/ for each test class.
    /// </summary>
    public class Servicio : IDisposable
    {
        /// <summary>
        /// The port comes from app settings and is used both to start the listener and to build
        /// every request URL.
        /// </summary>
        static readonly string puerto = ConfigurationManager.AppSettings["puerto"];
        static readonly object candado = new object();
        /// <summary>
        /// Guarded by candado, so only the first fixture constructed starts the listener and later
        /// ones reuse it.
        /// </summary>
        static bool iniciado;
        /// <summary>
        /// Seeds the schema counter from the clock so that separate runs tend to pick different
        /// names. For example, a seed of 123 makes the first schema administracion_9124.
        /// </summary>
        static int siguiente = (int)(DateTime.Now.Ticks % 900);
        /// <summary>
        /// One cookie jar per fixture, so cookies set by one call are sent on later calls of the
        /// same test class.
        /// </summary>
        readonly CookieContainer cookies = new CookieContainer();

        public string Esquema { get; }

        public Servicio()
        {
            lock (candado)
            {
                if (!iniciado)
                {
                    var listener = Inicio.Program.Iniciar(puerto);
                    new Thread(() => Inicio.Program.Atender(listener)) { IsBackground = true }.Start();
                    iniciado = true;
                }
                // Names fall between administracion_9000 and administracion_9999, so after 1000
                // fixtures a name repeats. UsuariosTests parses the digits after the prefix.
                Esquema = "administracion_" + (9000 + Interlocked.Increment(ref siguiente) % 1000).ToString("0000");
            }
            var db = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db");
            // Dropping and then creating the schema leaves it empty, even if a schema of the same
            // name already exists.
            Sql("DROP SCHEMA IF EXISTS \"" + Esquema + "\" CASCADE; CREATE SCHEMA \"" + Esquema + "\"");
            // Files run in ordinal name order, so a script can rely on tables created by scripts
            // whose names sort earlier.
            foreach (var archivo in Directory.GetFiles(db, "*.sql").OrderBy(a => a))
                Sql(File.ReadAllText(archivo));
        }

        /// <summary>Runs SQL in the test's schema.</summary>
        public void Sql(string sql, params object[] valores) => Ejecutar(sql, valores, c => c.ExecuteNonQuery());

        /// <summary>Runs a query in the test's schema and returns its first column of the first row (null for none).</summary>
        public object Valor(string sql, params object[] valores)
        {
            var valor = Ejecutar(sql, valores, c => c.ExecuteScalar());
            // A NULL value becomes null. ExecuteScalar also returns null when there are no rows.
            return valor == DBNull.Value ? null : valor;
        }

        T Ejecutar<T>(string sql, object[] valores, Func<NpgsqlCommand, T> accion)
        {
            // Each call opens its own connection with the search path set to the test schema, so
            // unqualified table names resolve there.
            var cadena = new NpgsqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["ModeloDatos"].ConnectionString) { SearchPath = Esquema };
            using (var conexion = new NpgsqlConnection(cadena.ToString()))
            using (var comando = new NpgsqlCommand(sql, conexion))
            {
                // Values bind in order to @p1, @p2 and so on, and a null value is sent as a
                // database NULL.
                for (int i = 0; i < valores.Length; i++)
                    comando.Parameters.AddWithValue("p" + (i + 1), valores[i] ?? DBNull.Value);
                conexion.Open();
                return accion(comando);
            }
        }

        /// <summary>POSTs the wrapped JSON body to the operation and returns its result (null for a void one).</summary>
        public JToken Llamar(string operacion, object cuerpo)
        {
            // Every operation is a POST to /Service.svc/ plus the operation name, on the loopback
            // address.
            var pedido = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + puerto + "/Service.svc/" + operacion);
            pedido.Method = "POST";
            pedido.ContentType = "application/json";
            pedido.CookieContainer = cookies;
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(cuerpo));
            using (var s = pedido.GetRequestStream())
                s.Write(bytes, 0, bytes.Length);
            try
            {
                using (var respuesta = (HttpWebResponse)pedido.GetResponse())
                using (var lector = new StreamReader(respuesta.GetResponseStream()))
                {
                    var texto = lector.ReadToEnd();
                    // The result is read from the operation name plus "Result" in the reply
                    // object. An empty body gives null, and so does a missing property.
                    return texto.Length == 0 ? null : JObject.Parse(texto)[operacion + "Result"];
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (var lector = new StreamReader(ex.Response.GetResponseStream()))
                    throw new ErrorDelServicio((int)((HttpWebResponse)ex.Response).StatusCode, lector.ReadToEnd());
            }
        }

        /// <summary>GETs a path of the start (e.g. "health") and returns its JSON value.</summary>
        public JToken Obtener(string ruta)
        {
            using (var cliente = new WebClient())
                return JToken.Parse(cliente.DownloadString("http://127.0.0.1:" + puerto + "/" + ruta));
        }

        /// <summary>
        /// CASCADE drops every object the db scripts created in the schema.
        /// </summary>
        public void Dispose() => Sql("DROP SCHEMA IF EXISTS \"" + Esquema + "\" CASCADE");
    }

    public class ErrorDelServicio : Exception
    {
        /// <summary>
        /// The HTTP status code of the failed reply.
        /// </summary>
        public int Estado { get; }
        public ErrorDelServicio(int estado, string mensaje) : base(mensaje) { Estado = estado; }
    }
}
