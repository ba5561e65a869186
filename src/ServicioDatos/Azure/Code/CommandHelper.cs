using ModeloDatos;
using Npgsql;

namespace ServicioDatos.Azure.Code
{
    /// <summary>
    /// Base de datos en la que trabaja un comando
    /// </summary>
    public enum TipoBase
    {
        /// <summary>
        /// La de los consorcios de una administración: su esquema
        /// </summary>
        Consorcio
    }

    /// <summary>
    /// Arma comandos de SQL sobre una conexión propia, para correrlos fuera del contexto de EF
    /// </summary>
    public class CommandHelper
    {
        private readonly string schema;

        public CommandHelper(string schema, TipoBase tipoBase)
        {
            this.schema = schema;
        }

        /// <summary>
        /// Comando sobre una conexión nueva, sin abrir, a la base del modelo y en el esquema del
        /// helper. La conexión se cierra al desechar el comando.
        /// </summary>
        public NpgsqlCommand GetCommand()
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var cadena = new NpgsqlConnectionStringBuilder(contexto.Database.Connection.ConnectionString) { SearchPath = schema };
                var conexion = new NpgsqlConnection(cadena.ConnectionString);
                var comando = new NpgsqlCommand { Connection = conexion };
                comando.Disposed += (s, e) => conexion.Dispose();
                return comando;
            }
        }
    }
}
