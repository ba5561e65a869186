using ModeloDatos;
using ModeloDatos.Tipos;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Tipos.Tipos;

namespace ServicioDatos.Azure
{
    public partial class Service
    {
        /// <summary>
        /// Registra la última actividad del usuario
        /// </summary>
        /// <param name="idUsuario">Id del usuario</param>
        /// <returns></returns>
        public bool GuardarUltimaActividadUsuario(Int32 idUsuario)
        {
            try
            {
                using (var contexto = Modelo.ObtenerContexto("adminglobal"))
                {
                    // The scalar function's result is returned as is; any exception, whether from
                    // the connection or the function, ends up as false.
                    return Modelo.EjecutarFuncionEscalar<bool>(contexto, "actualizar_ultima_actividad", new Dictionary<string, object>
                    {
                        {"usuario", idUsuario}
                    }, true, false);
                }
            }
            catch (Exception)
            {
                // A failure to record activity is reported as false and never thrown to the
                // caller.
                return false;
            }
        }

        /// <summary>
        /// Obtiene el listado de usuarios
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        public IList<TUsuarioListado> ListadoUsuarios(string schema, Int32 tipo, Int32 idConsorcio )
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                try
                {
                    // FirstOrDefault gives null when no administration has a nombreDb equal to the
                    // schema, and reading .id then throws, which reaches the catch block.
                    var vAdmin = contexto.administraciones.FirstOrDefault(l => l.nombreDb == schema).id;
                    var cur = Modelo.EjecutarFuncion<TUsuarioListado>(contexto, "listado_usuarios", new Dictionary<string, object>
                    {
                        {"_admin", vAdmin},
                        {"tipo", tipo},
                        {"id_consorcio", idConsorcio},
                    }, true, true);

                    return cur.ToList();
                }
                catch (Exception e)
                {
                    // The exception and its inner exception are written to the console and then
                    // rethrown, so callers still receive the failure.
                    Console.WriteLine(e); 
                    if (e.InnerException != null)
                        Console.WriteLine(e.InnerException);
                    throw;
                }
            }
        }
        /// <summary>
        /// Elimina un usuario existente en la base de datos
        /// </summary>
        /// <param name="schema">Esquema de la base de datos</param>
        /// <param name="id">Id del usuario a eliminar</param>
        /// <returns></returns>
        public Task<bool> EliminarUsuario(string schema, int id)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // SingleOrDefault throws if more than one user has the same id.
                var user = contexto.usuarios.SingleOrDefault(u => u.ID_USUARIO == id);
                if (user != null)
                {
                    contexto.usuarios.Remove(user);
                    // Success means that at least one row was saved.
                    return Task.FromResult(contexto.SaveChanges() > 0);
                }
            }
            // An id with no matching user gives false.
            return Task.FromResult(false);
        }

        /// <summary>
        /// Obtiene el listado de usuarios que están asociados a una unidad funcional
        /// </summary>
        /// <param name="schema">Esquema</param>
        /// <param name="idAdministracion">Administración</param>
        /// <param name="idUnidad">Unidad Funcional</param>
        /// <returns></returns>
        public async Task<IEnumerable<AsociacionUsuarioUnidadDTO>> ObtenerUsuariosAsociadosUnidad(string schema, int idAdministracion, string idUnidad)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // ConfigureAwait(false) avoids resuming on the captured context, and the result is
                // returned before the context is disposed.
                return await Modelo.EjecutarFuncionAsync<AsociacionUsuarioUnidadDTO>(contexto,
                    "usuarios_asociados_unidad", new Dictionary<string, object>()
                    {
                        {"id_administracion", idAdministracion},
                        {"id_unidad", idUnidad}
                    }, true, true).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Devuelve los usuarios que están actualmente conectados a la aplicación
        /// </summary>
        /// <param name="idSolicita">Id del usuario que está solictando el listado</param>
        /// <returns>ENumerable que contiene los usuarios activos</returns>
        public async Task<List<UsuarioConectado>> UsuariosConectados(Int32 idSolicita)
        {
            // This lookup always uses the "admintest" context, whatever schema the caller has.
            using (var contexto = Modelo.ObtenerContexto("admintest"))
            {
                var data = Modelo.EjecutarFuncion<UsuarioConectado>(contexto,
                    "seleccionar_usuarios_activos_chat", new Dictionary<string, object>
                    {
                        {"id_solicita", idSolicita}
                    }, true, true);

                // The result is listed before the context is disposed; if the function returns
                // null, the result is null.
                return data?.ToList();
            }
        }

        public async Task<usuarios> CargarUsuarioSinAsociacionesPorId(Int32 idUsuario)
        {
            using (var contextoDb = Modelo.ObtenerContexto("admintest"))
            {
                var usuario = contextoDb.usuarios
                    .FirstOrDefault(u => u.ID_USUARIO == idUsuario);

                // LockoutEnd is cleared only on the returned object; nothing is saved back. When
                // no user has the id, null is returned.
                if (usuario != null)
                    usuario.LockoutEnd = null;
                return usuario;
            }
        }
    }
}
