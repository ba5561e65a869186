/*
 * Reads and writes user records, their cash-box links (usuarios_caja) and desktop layout rows
 * (configuracion_escritorio) for the schema passed in, with "adminglobal" as the fallback schema.
 * Each method opens its own context through Modelo.ObtenerContexto, does its work and disposes it,
 * so no state is shared between calls. New rows get their keys from the current maximum plus one,
 * read inside the same context before SaveChanges. Loading by id or by name in a tenant schema
 * runs a stored procedure whose result sets are read in order: the user, then its cash-box links,
 * then its desktop configuration. Most writers catch every exception and report failure as false
 * or a message instead of throwing.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Collections.Generic;
using System.Data.Entity;
using System.Threading.Tasks;
using Microsoft.Data.Extensions;
using ModeloDatos;
using ModeloDatos.Tipos;
using System.ServiceModel.Activation;
using Newtonsoft.Json;
using ServicioDatos.Azure.Code;
using System.Diagnostics;

namespace ServicioDatos.Azure {
    public partial class Service : IService {
        /// <summary>
        /// Lists active users above level 2 that belong to the given administration or have
        /// idAdministracion -1. Users at level 5 are also included whatever their administration,
        /// so a level 5 user of administration 7 appears when asking for administration 3.
        /// </summary>
        public IList<ComboItem> UsuariosCombos(string schema,int idAdministracion,bool mostrarTodos) {
            using (var contexto = Modelo.ObtenerContexto(schema)) {
                // The filter and projection run in the database, and ToList materializes the
                // result so that the pseudo item can be inserted in memory.
                var valor = contexto.usuarios.Where(usuario => usuario.LG_ANULADO == false && usuario.nivel>2 && (usuario.idAdministracion == idAdministracion || usuario.idAdministracion == -1 || usuario.nivel == 5)).Select(usuario => new ComboItem { Activo = true, ID = usuario.ID_USUARIO, Nombre = usuario.DS_USUARIO }).ToList();
                if (mostrarTodos) {
                    valor.Insert(0, new ComboItem { Activo = true, ID = -1, Nombre = "[Todos]" });
                }
                return valor;
            }
        }
        public IList<ComboItemStr> UsuariosCombosCdUsuario(string schema, int idAdministracion, bool mostrarTodos) {
            using (var contexto = Modelo.ObtenerContexto(schema)) {
                var valor = contexto.usuarios.Where(usuario => usuario.LG_ANULADO == false && (usuario.idAdministracion == idAdministracion || usuario.idAdministracion == -1 || usuario.nivel == 5)).Select(usuario => new ComboItemStr { ID = usuario.CD_USUARIO, Nombre = usuario.DS_USUARIO }).ToList();
                if (mostrarTodos) {
                    valor.Insert(0, new ComboItemStr { ID = null, Nombre = "[Todos]" });
                }
                return valor;
            }
        }
        /// <summary>
        /// Creates a user with the next numeric id and links it to one cash box in a single save.
        /// Returns true on success; any exception, whether from the queries or from SaveChanges,
        /// yields false with no detail.
        /// </summary>
        public bool AgregarUsuario(string schema, short idCaja, string codigo, string nombre, string pass, bool anulado, int usuarioAlta, short nivel,int idAdministracion,int idConsorcio,int idProveedor,string idUnidad,string email,string cuit,string matricula,string direccion,string dni,string cpostal,int idLocalidad) {
            try {
                using (var contexto = Modelo.ObtenerContexto(schema)) {
                    int id = 0;
                    // On an empty table the LINQ to Entities Max throws because there is no value
                    // to return, so the catch turns that into 0 and the first user gets id 1.
                    try { id = contexto.usuarios.Max(u => u.ID_USUARIO); }
                    catch { id = 0; }
                    var usuario = new usuarios
                    {
                        DS_USUARIO = nombre,
                        CD_USUARIO = codigo,
                        DS_PASS = Password.HexString(pass),
                        LG_ANULADO = anulado,
                        DT_ALTA = DateTime.Now,
                        ID_USUARIO_ALTA = usuarioAlta,
                        nivel = nivel,
                        idAdministracion = idAdministracion,
                        bloqueado = false,
                        ID_USUARIO = id + 1,
                        dbAdmin = schema,
                        DS_MAIL = email,
                        EmailConfirmed=true,
                        idConsorcio=idConsorcio,
                        idProeevdor = idProveedor,
                        idUnidad=idUnidad,
                        cuit=cuit,
                        matricula=matricula,
                        direccion=direccion,
                        dni=dni,
                        cpostal=cpostal,
                        id_localidad=idLocalidad
                    };
                    // The entity is only staged here. Its ID_USUARIO is already set in memory,
                    // which lets the link row below refer to it before anything is saved.
                    contexto.usuarios.Add(usuario);
                    // The same max-plus-one scheme is used for the link table. Its ID is read as a
                    // wider integer and cast to int before being incremented.
                    try { id = (int)contexto.usuarios_caja.Max(u => u.ID); }
                    catch { id = 0; }
                    var relacionUsuarioCaja = new usuarios_caja { ID_USUARIO = usuario.ID_USUARIO, ID_CAJA = idCaja, ID = id + 1 };
                    contexto.usuarios_caja.Add(relacionUsuarioCaja);
                    // One SaveChanges writes the user and its link together. If it fails, the
                    // catch returns false and neither row is stored, because EF6 wraps SaveChanges
                    // in a transaction.
                    contexto.SaveChanges();
                }
                return true;
            }
            catch (Exception e) { return false; }
        }
        /// <summary>
        /// Updates an existing user's profile, password, level, state, cash box and extra data. It
        /// returns false on any exception.
        /// </summary>
        public bool GuardarUsuario(string schema, int idUsuario, short idCaja, string codigo, string nombre, string pass, bool anulado, short nivel,string email, string cuit, string matricula, string direccion, string dni, string cpostal, int idLocalidad,int idConsorcio, DateTime? fechaBloqueo,string altura,string departamento,int idCamara,string nombreCamara,string telefono) {
            try {
                using (var contexto = Modelo.ObtenerContexto(schema)) {
                    // If no user has this id, the next assignment dereferences null and the outer
                    // catch makes the method return false.
                    var usuario = contexto.usuarios.FirstOrDefault(u => u.ID_USUARIO == idUsuario);
                    usuario.DS_MAIL = email;
                    usuario.DS_USUARIO = nombre;
                    usuario.CD_USUARIO = codigo;
                    // An empty or null password leaves the stored value untouched, so an edit form
                    // can leave the field blank.
                    if (!string.IsNullOrEmpty(pass)) {
                        usuario.DS_PASS = Password.HexString(pass);
                    }
                    usuario.nivel = nivel;
                    usuario.LG_ANULADO = anulado;
                    // Only the first link row for the user is considered; its cash box is
                    // replaced. If the user has no link yet, one is created.
                    var usuarioCaja = contexto.usuarios_caja.FirstOrDefault(uCaja => uCaja.ID_USUARIO == idUsuario);
                    if (usuarioCaja != null) {
                        usuarioCaja.ID_CAJA = idCaja;
                    }
                    else {
                        // This Max is not guarded, so an empty usuarios_caja table makes it throw
                        // and the whole edit returns false.
                        usuarioCaja = new usuarios_caja { ID = contexto.usuarios_caja.Max(u => u.ID) + 1, ID_USUARIO = idUsuario, ID_CAJA = idCaja };
                        contexto.usuarios_caja.Add(usuarioCaja);
                    }
                    usuario.cuit = cuit;
                    usuario.matricula = matricula;
                    usuario.direccion = direccion;
                    usuario.dni = dni;
                    usuario.cpostal = cpostal;
                    usuario.id_localidad = idLocalidad;
                    usuario.idConsorcio = idConsorcio;
                    usuario.EmailConfirmed=true;
                    // Any existing extra data object is reused and only these five fields are
                    // overwritten; a fresh one is created only when the user has none.
                    var datosExtra = usuario.ExtraData;
                    if (datosExtra == null) datosExtra = new ExtraDataUsuarios();
                    datosExtra.Altura = altura;
                    datosExtra.Departamento = departamento;
                    datosExtra.Camara = idCamara;
                    datosExtra.NombreCamara = nombreCamara;
                    datosExtra.Telefono = telefono;
                    // Assigning the object back makes the entity hold it even when it was newly
                    // created above.
                    usuario.ExtraData = datosExtra;
                    contexto.SaveChanges();
                    return true;
                }
            }
            catch (Exception e) { return false; }
        }
        /// <summary>
        /// Inserts or updates a batch of users in one save. Both next ids are read once before the
        /// loop and incremented in memory, because rows added in this loop are invisible to Max
        /// until SaveChanges. For example, with a highest user id of 10, two new users get 11 and
        /// 12.
        /// </summary>
        public bool GuardarUsuarios(string schema, IList<usuarios> usuarios) {
            try {
                using (var contexto = Modelo.ObtenerContexto(schema)) {
                    int nextIdUsuario = contexto.usuarios.Max(u => u.ID_USUARIO) + 1;
                    long nextIdUsuarioCaja = contexto.usuarios_caja.Max(u => u.ID)+1;
                    foreach (var usuario in usuarios) {
                        // Matching uses the incoming ID_USUARIO. An incoming id that is not in the
                        // table, such as 0, creates a new row with a freshly assigned id instead
                        // of the one supplied.
                        var usuarioAGuardar = contexto.usuarios.FirstOrDefault(u => u.ID_USUARIO == usuario.ID_USUARIO);
                        if (usuarioAGuardar == null) {
                            usuarioAGuardar = new ModeloDatos.usuarios
                            {
                                ID_USUARIO = nextIdUsuario++,
                                CD_USUARIO = usuario.CD_USUARIO,
                                DS_USUARIO = usuario.DS_USUARIO,
                                DS_PASS = usuario.DS_PASS,
                                LG_ANULADO = usuario.LG_ANULADO,
                                DT_ALTA = usuario.DT_ALTA,
                                ID_USUARIO_ALTA = usuario.ID_USUARIO_ALTA,
                                nivel = usuario.nivel,
                                idAdministracion = usuario.idAdministracion
                            };
                            contexto.usuarios.Add(usuarioAGuardar);
                        }
                        // These assignments run for both new and existing rows, so the incoming
                        // values always win.
                        usuarioAGuardar.DS_MAIL = usuario.DS_MAIL;
                        usuarioAGuardar.DS_USUARIO = usuario.DS_USUARIO;
                        usuarioAGuardar.CD_USUARIO = usuario.CD_USUARIO;
                        usuarioAGuardar.DT_ALTA = usuario.DT_ALTA;
                        usuarioAGuardar.ID_USUARIO_ALTA = usuario.ID_USUARIO_ALTA;
                        usuarioAGuardar.idAdministracion = usuario.idAdministracion;
                        usuarioAGuardar.idConsorcio = usuario.idConsorcio;
                        usuarioAGuardar.idProeevdor = usuario.idProeevdor;
                        usuarioAGuardar.idUnidad = usuario.idUnidad;
                        // The password is copied as given, without going through
                        // Password.HexString, so callers must supply it in its stored form. An
                        // empty value keeps the current one.
                        if (!string.IsNullOrEmpty(usuario.DS_PASS)) {
                            usuarioAGuardar.DS_PASS = usuario.DS_PASS;
                        }
                        usuarioAGuardar.nivel = usuario.nivel;
                        usuarioAGuardar.LG_ANULADO = usuario.LG_ANULADO;
                        var usuarioCaja = contexto.usuarios_caja.FirstOrDefault(uCaja => uCaja.ID_USUARIO == usuario.ID_USUARIO);
                        // A user with no link row gets one with ID_CAJA -1 and the next link id
                        // from the in-memory counter.
                        if (usuarioCaja == null) {
                            usuarioCaja = new usuarios_caja
                            {
                                ID = nextIdUsuarioCaja++,
                                ID_USUARIO = usuarioAGuardar.ID_USUARIO,
                                ID_CAJA = -1
                            };
                            contexto.usuarios_caja.Add(usuarioCaja);
                        }
                    }
                    // All inserts and updates from the batch are written in one SaveChanges. Any
                    // exception returns false and nothing from the batch is stored.
                    contexto.SaveChanges();
                    return true;
                }
            }
            catch { return false; }
        }
        /// <summary>
        /// Loads a user by id through the cargar_usuario_por_id stored procedure and fills its
        /// cash-box and desktop lists from the following result sets. An empty schema falls back to
        /// "adminglobal". It returns null when the first result set has no rows.
        /// </summary>
        public async Task<usuarios> CargarUsuarioPorId(string schema, int id) {
            using (var contexto = Modelo.ObtenerContexto(!string.IsNullOrEmpty(schema) ? schema : "adminglobal")) {
                var comm = Modelo.CreateStoreCommand(contexto, "cargar_usuario_por_id", CommandType.StoredProcedure);
                var paramId = comm.CreateParameter();
                paramId.DbType = DbType.Int32;
                paramId.ParameterName = "_id_usuario";
                paramId.Value = id;
                comm.Parameters.Add(paramId);
                // The command runs on the context's store connection, which is opened by hand here
                // and closed in the finally block even when reading throws.
                comm.Connection.Open();
                try {
                    // The read runs inside a ReadUncommitted transaction that is passed to
                    // EjecutarReader along with the command.
                    using (var transaccion = comm.Connection.BeginTransaction(IsolationLevel.ReadUncommitted)) {
                        using (var reader = await Modelo.EjecutarReader(comm, comm.Connection, transaccion)) {
                            if (!reader.HasRows) {
                                return null;
                            }
                            var usuario = reader.Materialize<usuarios>().ToList().FirstOrDefault();
                            if (usuario != null) {
                                // NextResult moves to the cash-box result set. If mapping fails,
                                // the error is rethrown unless the user is at level 2; for level 2
                                // the list is left as it was.
                                if(reader.NextResult()) {
                                    try {
                                        usuario.usuarios_caja = reader.Materialize<usuarios_caja>().ToList();
                                    }
                                    catch {
                                        if(usuario.nivel!=2) {
                                            throw;
                                        }
                                    }
                                }
                                // The third result set holds the desktop configuration and follows
                                // the same level 2 rule on mapping errors.
                                if(reader.NextResult()) {
                                    try {
                                        usuario.configuracion_escritorio = reader.Materialize<configuracion_escritorio>().ToList();
                                    } catch {
                                        if(usuario.nivel != 2) {
                                            throw;
                                        }
                                    }
                                }
                                
                            }
                            return usuario;
                        }
                    }
                }
                finally {
                    if (comm.Connection.State == ConnectionState.Open) {
                        comm.Connection.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Returns the cash box of the user's first link row. Any exception, including the null
        /// dereference when the user has no link, gives -1.
        /// </summary>
        public short UsuarioCaja(string schema, int idUsuario) {
            using (var contexto = Modelo.ObtenerContexto(schema)) {
                try {
                    return contexto.usuarios_caja.FirstOrDefault(c => c.ID_USUARIO == idUsuario).ID_CAJA;
                }
                catch (Exception ex) {
                    return -1;
                }
            }
        }
        /// <summary>
        /// Lists active level 6 users of exactly this administration. Unlike the other combos,
        /// there is no -1 or level 5 exception in the filter.
        /// </summary>
        public IList<ComboItem> ObtenerAdministradoresCombo(string schema, int idAdministracion, bool mostrarNinguno) {
            using (var context = Modelo.ObtenerContexto(schema)) {
                var valor = context.usuarios.Where(usuario => usuario.LG_ANULADO == false && usuario.nivel == 6 && usuario.idAdministracion == idAdministracion).Select(usuario => new ComboItem { Activo = true, ID = usuario.ID_USUARIO, Nombre = usuario.DS_USUARIO }).ToList();
                // The optional "[Ninguno]" entry uses ID -1 and goes first.
                if (mostrarNinguno) {
                    valor.Insert(0, new ComboItem { Activo = true, ID = -1, Nombre = "[Ninguno]" });
                }
                return valor;
            }
        }
        /// <summary>
        /// Creates a user after checking that its login code is free, and returns a success flag
        /// together with a message for the caller to show. It also fills the identity fields:
        /// NormalizedUserName, EmailConfirmed, PhoneNumberConfirmed, TwoFactorEnabled and
        /// SecurityStamp.
        /// </summary>
        public KeyValuePair<bool, string> AgregarUsuarioNuevo(string schema, short idCaja, string codigo, string nombre, string pass, bool anulado, int usuarioAlta, short nivel,int idAdministracion, int idConsorcio,int idProveedor,string idUnidad,string email,string cuit,string matricula, string direccion, string dni,string cpostal,int idLocalidad,string altura,string departamento,int idCamara,string nombreCamara,string telefono) {
            try {
                using (var context = Modelo.ObtenerContexto(schema)) {
                    int id = 0;
                    // The duplicate check runs in the database, so whether codes that differ only
                    // in letter case collide depends on the column's collation.
                    if(context.usuarios.FirstOrDefault(u=>u.CD_USUARIO==codigo)!=null) {
                        return new KeyValuePair<bool, string>(false,"El nombre de usuario ya está registrado. Debe ingresar uno diferente.");
                    }
                    // On an empty users table Max throws and the catch starts ids at 1.
                    try { id = context.usuarios.Max(u => u.ID_USUARIO); }
                    catch { id = 0; }
                    // NormalizedUserName is the code upper-cased with invariant culture, so it is
                    // the same on any server locale. EmailConfirmed is false only for level 2
                    // users. Each user gets a new GUID as its security stamp.
                    var usuario = new usuarios
                    {
                        ID_USUARIO = id + 1,
                        CD_USUARIO = codigo,
                        DS_USUARIO = nombre,
                        DS_PASS = Password.HexString(pass),
                        LG_ANULADO = anulado,
                        DT_ALTA = DateTime.Now,
                        ID_USUARIO_ALTA = usuarioAlta,
                        nivel = nivel,
                        idAdministracion = idAdministracion,
                        dbAdmin = schema,
                        DS_MAIL = email,
                        idConsorcio=idConsorcio,
                        idProeevdor = idProveedor,
                        idUnidad=idUnidad,
                        cuit=cuit,
                        matricula=matricula,
                        direccion=direccion,
                        dni=dni,
                        cpostal=cpostal,
                        id_localidad=idLocalidad,
                        NormalizedUserName = codigo.ToUpperInvariant(),
                        EmailConfirmed=nivel!=2,
                        PhoneNumberConfirmed=false,
                        TwoFactorEnabled=false,
                        SecurityStamp=Guid.NewGuid().ToString()
                    };
                    var data = new ExtraDataUsuarios();
                    data.Altura = altura;
                    data.Departamento = departamento;
                    data.Camara = idCamara;
                    data.NombreCamara = nombreCamara;
                    data.Telefono = telefono;
                    usuario.ExtraData = data;
                    context.usuarios.Add(usuario);
                    // The link id uses max plus one on usuarios_caja and is cast to int as in
                    // AgregarUsuario.
                    try { id = (int)context.usuarios_caja.Max(u => u.ID); }
                    catch { id = 0; }
                    var relacionUsuarioCaja = new usuarios_caja { ID_USUARIO = usuario.ID_USUARIO, ID_CAJA=idCaja, ID = id + 1 };
                    context.usuarios_caja.Add(relacionUsuarioCaja);
                    // Users above level 3 start with three desktop widgets: Pendientes and Valores
                    // en cartera in column 1, and Comprobantes in column 2. A level 3 user gets
                    // none.
                    if(nivel>3) {
                        configuracion_escritorio configuracion = new configuracion_escritorio {
                            id_administracion=idAdministracion,
                            id_usuario=usuario.ID_USUARIO,
                            columna=1,
                            componente= "AdministracionGlobalUI2.Escritorio.VencimientosPendientes",
                            config_componente= "{tools:toolsIncidentes}",
                            titulo="Pendientes"
                        };
                        context.configuracion_escritorio.Add(configuracion);
                        configuracion = new configuracion_escritorio {
                            id_administracion=idAdministracion,
                            id_usuario=usuario.ID_USUARIO,
                            columna=2,
                            componente= "AdministracionGlobalUI2.Escritorio.VencimientosComprobantes",
                            config_componente= "{tools:toolsComprobantesEscritorio}",
                            titulo="Comprobantes"
                        };
                        context.configuracion_escritorio.Add(configuracion);
                        configuracion = new configuracion_escritorio {
                            id_administracion=idAdministracion,
                            id_usuario=usuario.ID_USUARIO,
                            columna=1,
                            componente= "AdministracionGlobalUI2.Escritorio.VencimientosCheques",
                            config_componente= "{tools:toolsChequesEscritorio}",
                            titulo="Valores en cartera"
                        };
                        context.configuracion_escritorio.Add(configuracion);
                    }
                    // The user, its link and any widgets are written in one SaveChanges. A failure
                    // anywhere returns the generic error message instead of throwing.
                    context.SaveChanges();
                }
                return new KeyValuePair<bool, string>(true, "Usuario guardado con éxito.");
            }
            catch { return new KeyValuePair<bool, string>(false, "Hubo un error al guardar."); }
        }
        /// <summary>
        /// Moves a user in "adminglobal" to another administration and sets dbAdmin to that
        /// administration's nombreDb. It then returns the user with its desktop rows and the
        /// cash-box rows that EstablecerCaja gives for the new schema. It returns null on any
        /// exception, including an unknown user or administration id.
        /// </summary>
        public usuarios EstablecerAdministracionDesarrollador(int idUsuario, int idAdministracion) {
            try {
                using (var context = Modelo.ObtenerContexto("adminglobal")) {
                    var u = context.usuarios.SingleOrDefault(x => x.ID_USUARIO == idUsuario);
                    // This query is deferred and only runs when the loop below enumerates it,
                    // which happens before SaveChanges.
                    var configuracion = context.configuracion_escritorio.Where(c => c.id_usuario == u.ID_USUARIO);
                    u.configuracion_escritorio = new List<configuracion_escritorio>();
                    u.idAdministracion = idAdministracion;
                    u.dbAdmin = context.administraciones.FirstOrDefault(a => a.id == idAdministracion).nombreDb;
                    foreach (var c in configuracion) {
                        u.configuracion_escritorio.Add(c);
                    }
                    context.SaveChanges();
                    // EstablecerCaja is called only after the administration change has been
                    // saved, and it receives the new dbAdmin value as its schema.
                    var uCaja = EstablecerCaja(u.dbAdmin, u.ID_USUARIO);
                    u.usuarios_caja = new List<usuarios_caja>();
                    foreach (var c in uCaja) {
                        u.usuarios_caja.Add(c);
                    }
                    return u;
                }
            }
            catch {
                return null;
            }
        }
        /// <summary>
        /// Maps an application name to the id of the administraciones row whose nombreDb matches.
        /// Nothing here catches, so an unknown name raises a NullReferenceException to the caller.
        /// </summary>
        public int ObtenerAppID(string appName) {
            using (var context = Modelo.ObtenerContexto("adminglobal")) {
                return context.administraciones.FirstOrDefault(a => a.nombreDb == appName).id;
            }
        }

        /// <summary>
        /// Finds a user by login code. For "adminglobal" it is a plain query and the cash-box and
        /// desktop lists are not filled. For any other schema, the stored procedure's three result
        /// sets are read as in CargarUsuarioPorId.
        /// </summary>
        private async Task<usuarios> CargarUsuario(string nombre,string schema="adminglobal") {
            using (var context = Modelo.ObtenerContexto(schema)) {
                // Every SQL statement this context sends is written to Trace.
                context.Database.Log = (s) => Trace.WriteLine(s);
                // Surrounding spaces are trimmed so that a padded name still matches. A null name
                // throws here.
                nombre = nombre.Trim();
                if(schema== "adminglobal") {
                    return context.usuarios.FirstOrDefault(u => u.CD_USUARIO == nombre);
                }
                var comm = Modelo.CreateStoreCommand(context, schema== "adminglobal" ? "cargar_usuario_por_nombre_solo":"cargar_usuario_por_nombre", CommandType.StoredProcedure);
                var paramNombre = comm.CreateParameter();
                paramNombre.DbType = DbType.StringFixedLength;
                paramNombre.ParameterName = "_nombre_usuario";
                paramNombre.Value = nombre;
                comm.Parameters.Add(paramNombre);
                comm.Connection.Open();
                try {
                    using (var transaccion = comm.Connection.BeginTransaction(IsolationLevel.ReadUncommitted)) {
                        using (var reader = await Modelo.EjecutarReader(comm, comm.Connection, transaccion)) {
                            // If the procedure returns no user row, the result is null.
                            if (!reader.HasRows) {
                                return null;
                            }
                            var usuario = reader.Materialize<usuarios>().ToList().FirstOrDefault();
                            if (usuario != null && schema!= "adminglobal") {
                                // A list is filled only when its result set exists and has rows. A
                                // mapping error here leaves an empty list for every level instead
                                // of rethrowing.
                                if(reader.NextResult() && reader.HasRows) {
                                    try {
                                        usuario.usuarios_caja = reader.Materialize<usuarios_caja>().ToList();
                                    }
                                    catch {
                                        usuario.usuarios_caja = new List<usuarios_caja>();
                                    }
                                }
                                if(reader.NextResult() && reader.HasRows) {
                                    try {
                                    usuario.configuracion_escritorio = reader.Materialize<configuracion_escritorio>().ToList();
                                    }
                                    catch {
                                        usuario.configuracion_escritorio = new List<configuracion_escritorio>();
                                    }
                                }
                            } else if(usuario != null && schema== "adminglobal") {
                                usuario.configuracion_escritorio = new List<configuracion_escritorio>();
                                usuario.usuarios_caja = new List<usuarios_caja>();
                            }
                            // Level 5 users always leave with non-null lists, so code that walks
                            // their desktop or cash-box collections does not meet null.
                            if(usuario != null && usuario.nivel==5) {
                                //Si pensamos que el develper cuando carga los usuarios, puede llegar a usar configuracion de escritorio y usuario caja, lo inicializo para evitar errores de usuario sin referencias.
                                if (usuario.configuracion_escritorio == null) {
                                    usuario.configuracion_escritorio = new List<configuracion_escritorio>();
                                }
                                if (usuario.usuarios_caja == null) {
                                    usuario.usuarios_caja = new List<usuarios_caja>();
                                }
                            }
                            return usuario;
                        }
                    }
                }
                finally {
                    if (comm.Connection.State == ConnectionState.Open) {
                        comm.Connection.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Looks the name up in the default "adminglobal" schema.
        /// </summary>
        public async Task<usuarios> CargarUsuarioPorNombre(string nombre) {
            return await CargarUsuario(nombre);
        }
        /// <summary>
        /// Same lookup in the given schema, which goes through the stored procedure when it is not
        /// "adminglobal".
        /// </summary>
        public async Task<usuarios> CargarUsuarioPorNombreSchema(string schema,string nombre) {
            return await CargarUsuario(nombre,schema);
        }
        /// <summary>
        /// Saves a whole user object into the schema named by its dbAdmin, or "adminglobal" when
        /// that is null. It updates the row with the same id if there is one and inserts the object
        /// otherwise. Returns false on any exception.
        /// </summary>
        public bool GuardarUsuarioDirecto(usuarios usuario) {
            try {
                using (var context = Modelo.ObtenerContexto(usuario.dbAdmin ?? "adminglobal")) {
                    // tomo la referencia porque el context tiene proxies habilitados y entity framework automaticamente se encarga de todo incluso los cambios de propiedad.
                    var reference = context.usuarios.FirstOrDefault(u => u.ID_USUARIO == usuario.ID_USUARIO);
                    if (reference != null)
                    {
                        // SetValues copies the incoming object's scalar property values onto the
                        // tracked row, so EF writes only the columns whose values changed.
                        // Navigation collections are not copied.
                        context.Entry(reference).CurrentValues.SetValues(usuario);
                    }
                    else {
                        // With no row for that id, the object is inserted with the id it already
                        // carries.
                        context.usuarios.Add(usuario);
                    }
                    context.SaveChanges();
                }
                return true;
            }
            catch { return false; }
        }
        /// <summary>
        /// Changes the password and display name of a user in "adminglobal", but only when the old
        /// password's hash matches the stored one. A wrong old password or an unknown id returns
        /// false, and database errors are not caught.
        /// </summary>
        public bool CambiarPassUsuario(int idUsuario,string nombre,string passViejo,string passNuevo) {
            using (var context = Modelo.ObtenerContexto("adminglobal")) {
                var _passViejo = Password.HexString(passViejo);
                var u = context.usuarios.FirstOrDefault(a => a.ID_USUARIO == idUsuario && a.DS_PASS == _passViejo);
                // The type test is false for null, so no match leaves the row unchanged.
                if (u is usuarios) {
                    u.DS_PASS = Password.HexString(passNuevo);
                    u.DS_USUARIO = nombre;
                    context.SaveChanges();
                    return true;
                }
                return false;
            }
        }
    }
}
