/*
 * Reads and writes administration records and the file attachments linked to other records, each
 * method opening its own database context for the given schema through Modelo.ObtenerContexto and
 * disposing it before it returns. The administration methods run their work inside Task.Run and
 * await it with ConfigureAwait(false), while the attachment methods run synchronously on the
 * caller's thread. Two listing methods call stored procedures through a raw command, a
 * read-uncommitted transaction and a connection they open and close themselves; the rest use LINQ
 * over the context's sets. Writes either copy values onto a tracked entity or attach one and flag
 * it as modified, then call SaveChanges once, and three methods turn any exception into false or
 * null instead of throwing.
 */
using Microsoft.Data.Extensions;
using ModeloDatos;
using ModeloDatos.Tipos;
using NLog;
using ServicioDatos.Azure.Code;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.ServiceModel.Activation;
using Npgsql;
using System.Web;

namespace ServicioDatos.Azure
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [InspectorMensajesAtributo]
    public partial class Service : IService
    {
        /// <summary>
        /// Static, so one logger is shared by every Service instance.
        /// </summary>
        private static Logger _logger;

        /// <summary>
        /// Built once, when the class is first used, from
        /// TUnidadesCbtesAgrupadosDistribucion.Materialize, and then shared as a static read-only
        /// specification by every instance.
        /// </summary>
        private static readonly Materializer<TUnidadesCbtesAgrupadosDistribucion> s_TUnidadesCbtesAgrupadosDistribucion = Materializer.CreateSpecification(TUnidadesCbtesAgrupadosDistribucion.Materialize);


        /// <summary>
        /// Row parser for TLineaDistribucion obtained once from ParserConfigTransLiquidaciones; as
        /// a static Func it is reused for each IDataRecord it is given rather than rebuilt per
        /// call.
        /// </summary>
        private static readonly Func<IDataRecord, TLineaDistribucion> funcLineasDist = ParserConfigTransLiquidaciones.GetDataRecordParserDict<TLineaDistribucion>();


        /// <summary>
        /// Specification built once from MaterializeIDictionary that produces one
        /// IDictionary&lt;string, object&gt; per record.
        /// </summary>
        private static readonly Materializer<IDictionary<string, object>> IDictionaryMaterializer = Materializer.CreateSpecification(MaterializeIDictionary);


        #region "administraciones"
        /// <summary>
        /// Matches the row whose nombreDb equals the schema string, returning null when none does.
        /// </summary>
        public async Task<administraciones> CargarAdministracion(string schema, int idAdministracion)
        {
            // Task.Run moves the blocking Entity Framework query to a pool thread, and
            // ConfigureAwait(false) resumes without capturing the caller's context.
            return await Task.Run(() =>
            {
                using (var dbContext = Modelo.ObtenerContexto(schema))
                {
                    return dbContext.administraciones.FirstOrDefault(a => a.nombreDb == schema);
                } 
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Always opens the context for the fixed "adminglobal" schema and finds the row by id,
        /// returning null when no row has it.
        /// </summary>
        public async Task<administraciones> CargarAdministracionPorId(int idAdministracion)
        {
            return await Task.Run(() =>
            {
                using (var dbContext = Modelo.ObtenerContexto("adminglobal"))
                {
                    return dbContext.administraciones.FirstOrDefault(a => a.id == idAdministracion);
                } 
            }).ConfigureAwait(false);
        }
        public async Task<bool> GuardarAdministracion(string schema, administraciones administracion)
        {
            return await Task.Run(() =>
                {
                    using (var dbContext = Modelo.ObtenerContexto(schema))
                    {
                        try
                        {
                            // Loading the stored row makes the context track it, so copying the
                            // incoming values onto it lets SaveChanges write just the properties
                            // that changed. If no row has that id, the first assignment below
                            // throws and the method returns false, as it does for any save
                            // failure.
                            administraciones administracionExistente = dbContext.administraciones.FirstOrDefault(a => a.id == administracion.id);

                            administracionExistente.alineacion_imagen = administracion.alineacion_imagen;
                            administracionExistente.alineacion_texto_membrete_inferior = administracion.alineacion_texto_membrete_inferior;
                            administracionExistente.alineacion_texto_membrete_medio = administracion.alineacion_texto_membrete_medio;
                            administracionExistente.alineacion_texto_membrete_superior = administracion.alineacion_texto_membrete_superior;
                            administracionExistente.alto_imagen = administracion.alto_imagen;
                            administracionExistente.anho_imagen = administracion.anho_imagen;
                            administracionExistente.direccion = administracion.direccion;
                            administracionExistente.horarios = administracion.horarios;
                            administracionExistente.mail = administracion.mail;
                            administracionExistente.mostrar_imagen_membrete = administracion.mostrar_imagen_membrete;
                            administracionExistente.nombre = administracion.nombre;
                            administracionExistente.nombreDb = administracion.nombreDb;
                            administracionExistente.nroCuit = administracion.nroCuit;
                            administracionExistente.nroRegistro = administracion.nroRegistro;
                            administracionExistente.razonSocial = administracion.razonSocial;
                            administracionExistente.repServer = administracion.repServer;
                            administracionExistente.telefonos = administracion.telefonos;
                            administracionExistente.texto_membrete_inferior = administracion.texto_membrete_inferior;
                            administracionExistente.texto_membrete_medio = administracion.texto_membrete_medio;
                            administracionExistente.texto_membrete_superior = administracion.texto_membrete_superior;
                            administracionExistente.url = administracion.url;
                            administracionExistente.ancho_columna_centro = administracion.ancho_columna_centro;
                            administracionExistente.ancho_columna_derecha = administracion.ancho_columna_derecha;
                            administracionExistente.ancho_columna_izquierda = administracion.ancho_columna_izquierda;
                            administracionExistente.fuente_texto_inferior = administracion.fuente_texto_inferior;
                            administracionExistente.fuente_texto_medio = administracion.fuente_texto_medio;
                            administracionExistente.fuente_texto_superior = administracion.fuente_texto_superior;
                            administracionExistente.tamanio_fuente_texto_inferior = administracion.tamanio_fuente_texto_inferior;
                            administracionExistente.tamanio_fuente_texto_medio = administracion.tamanio_fuente_texto_medio;
                            administracionExistente.tamanio_fuente_texto_superior = administracion.tamanio_fuente_texto_superior;
                            administracionExistente.activa = administracion.activa;
                            // Single save; the caller gets true only after it completes.
                            dbContext.SaveChanges();

                            return true;
                        }
                        catch(Exception ex)
                        {
                            return false;
                        }
                    } 
                }).ConfigureAwait(false);
        }

        public async Task<administraciones> AgregarAdministracion(string schema, administraciones administracion)
        {
            return await Task.Run(() =>
            {
                using (var dbContext = Modelo.ObtenerContexto(schema))
                {
                    try
                    {
                        // The factory fills required values; the -1 id is replaced below with the
                        // computed one.
                        administraciones nuevaAdministracion = administraciones.Createadministraciones(-1, administracion.nombre, 33.33M, 33.33M, 33.33M, 5, 5, 5, "Arial", "Arial", "Arial");
                        // Next id is the current maximum plus one, so a maximum of 12 gives 13; on
                        // an empty table Max throws and the catch returns null.
                        int id = dbContext.administraciones.Max(a => a.id) + 1;
                        // Takes the highest nombreDb containing "administracion_", parses the
                        // segment after the first underscore, adds one and pads to four digits:
                        // "administracion_0007" gives 7, then 8, then "administracion_0008". Max
                        // compares strings here, so the zero padding keeps that order numeric up
                        // to 9999.
                        string nombreDb = string.Format("administracion_{0:0000}", ((Convert.ToInt32(dbContext.administraciones.Where(a => a.nombreDb.Contains("administracion_")).Max(a => a.nombreDb).Split('_')[1]) + 1)));

                        nuevaAdministracion.nombre = administracion.nombre;
                        nuevaAdministracion.razonSocial = administracion.razonSocial;
                        nuevaAdministracion.nroRegistro = administracion.nroRegistro;
                        nuevaAdministracion.nroCuit = administracion.nroCuit;
                        nuevaAdministracion.direccion = administracion.direccion;
                        nuevaAdministracion.url = administracion.url;
                        nuevaAdministracion.mail = administracion.mail;
                        nuevaAdministracion.horarios = administracion.horarios;
                        nuevaAdministracion.telefonos = administracion.telefonos;
                        nuevaAdministracion.anho_imagen = 10;
                        nuevaAdministracion.id = id;
                        nuevaAdministracion.nombreDb = nombreDb;

                        // Add plus SaveChanges inserts the row; the returned entity carries the
                        // computed id and nombreDb, and any exception yields null instead.
                        dbContext.administraciones.Add(nuevaAdministracion);
                        dbContext.SaveChanges();
                        return nuevaAdministracion;
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }).ConfigureAwait(false);
        }

        public async Task<IList<TAdministracion>> ListadoAdministraciones(string schema)
        {

            // Because the lambda is async, Task.Run unwraps the inner Task, so awaiting yields the
            // list itself.
            return await Task.Run(async () =>
            {
                List<TAdministracion> listado = new List<TAdministracion>();
                using (var contexto = Modelo.ObtenerContexto(schema))
                {
                    // Runs the stored procedure listado_administraciones through a raw store
                    // command; the connection is opened by hand here and closed in the finally
                    // block below.
                    var command = Modelo.CreateStoreCommand(contexto, "listado_administraciones", CommandType.StoredProcedure);
                    command.Connection.Open();
                    try
                    {
                        // Rows are read inside a read-uncommitted transaction, which is committed
                        // only after every row has been consumed.
                        using (var t = command.Connection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                        {
                            using (var reader = await Modelo.EjecutarReader(command, command.Connection, t))
                            {
                                // An empty result returns null rather than an empty list; the
                                // finally block still closes the connection on this path.
                                if (!reader.HasRows)
                                {
                                    return null;
                                }
                                while (reader.Read())
                                {
                                    // Each row supplies one value in column 0, which the provider
                                    // converts into a TAdministracion.
                                    listado.Add(reader.GetFieldValue<TAdministracion>(0));
                                }
                            }
                            t.Commit();
                        }

                    }
                    finally
                    {
                        // Closes only if the connection is still open, so this runs after early
                        // returns and exceptions as well.
                        if (command.Connection.State == ConnectionState.Open)
                        {
                            command.Connection.Close();
                        }
                    }
                    return listado;
                }
            }).ConfigureAwait(false);
        }

        public async Task<IList<administraciones>> ListadoAdministracionesSimple(string schema)
        {
            return await Task.Run(() =>
            {
                using (var dbContext = Modelo.ObtenerContexto(schema))
                {
                    // ToList materializes the rows while the context is still open; a deferred
                    // query enumerated after the using block would hit a disposed context.
                    return dbContext.administraciones.Select(admin => admin).ToList();
                }
            }).ConfigureAwait(false);
        }


        public async Task<IList<ComboItem>> AdministracionesCombos(string schema)
        {
            return await Task.Run(async () =>
            {
                List<ComboItem> listado = new List<ComboItem>();
                using (var contexto = Modelo.ObtenerContexto(schema))
                {
                    // Same pattern as ListadoAdministraciones, with administraciones_combo and
                    // ComboItem rows; here the transaction and reader share one using block, so
                    // Commit runs before the reader is disposed.
                    var command = Modelo.CreateStoreCommand(contexto, "administraciones_combo", CommandType.StoredProcedure);
                    command.Connection.Open();
                    try
                    {
                        using (var t = command.Connection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                        using (var reader = await Modelo.EjecutarReader(command, command.Connection, t))
                        {
                            if (!reader.HasRows)
                            {
                                // No rows gives null, not an empty list.
                                return null;
                            }
                            while (reader.Read())
                            {
                                listado.Add(reader.GetFieldValue<ComboItem>(0));
                            }
                            t.Commit();
                        }

                    }
                    finally
                    {
                        if (command.Connection.State == ConnectionState.Open)
                        {
                            command.Connection.Close();
                        }
                    }
                    return listado;
                }
            }).ConfigureAwait(false);
        }
        #endregion
        #region "Archivos"

        public archivos CargarArchivo(string schema, int idArchivo)
        {
            using (var dbContext = Modelo.ObtenerContexto(schema))
            {
                // Null when no archivo has idArchivo.
                return dbContext.archivos.FirstOrDefault(a => a.id == idArchivo);
            }
        }
        public int GuardarArchivo(string schema, archivos archivo)
        {
            using (var dbContext = Modelo.ObtenerContexto(schema))
            {
                // An id of -1 marks a new attachment to insert; any other id is treated as an
                // existing row.
                if (archivo.id == -1)
                {
                    dbContext.archivos.Add(archivo);
                }
                else
                {
                    // Attach followed by the Modified state marks every property as changed, so
                    // SaveChanges updates all columns from the given object without loading the
                    // row first.
                    dbContext.archivos.Attach(archivo);
                    dbContext.Entry(archivo).State = EntityState.Modified;
                }
                dbContext.SaveChanges();
            }
            // Read after SaveChanges, so a key the store assigns on insert, if the model has one,
            // is what the caller receives.
            return archivo.id;
        }
        public IList<archivos> CargarArchivosRelacion(string schema, short tipoRelacion, int idRelacion)
        {
            using (var dbContext = Modelo.ObtenerContexto(schema))
            {
                // ToList runs the query before the context is disposed.
                return dbContext.archivos.Where(a => a.tipo_relacion == tipoRelacion && a.id_relacion == idRelacion).ToList();
            }
        }

        public IList<archivos> CargarArchivosLineaRelacion(string schema, short tipoRelacion, int idRelacion, short lineaRelacion)
        {
            using (var dbContext = Modelo.ObtenerContexto(schema))
            {
                return dbContext.archivos.Where(a => a.tipo_relacion == tipoRelacion && a.id_relacion == idRelacion && a.linea_relacion == lineaRelacion).ToList();
            }
        }
        public IList<ComboSeleccionArchivos> MovimientosConArchivos(string schema, IList<ComboRelacionesItem> movimientos)
        {
            List<ComboSeleccionArchivos> archivosRes = new List<ComboSeleccionArchivos>();

            using (var dbContext = Modelo.ObtenerContexto(schema))
            {
                foreach(ComboRelacionesItem det in movimientos)
                {
                    // One query per movement, filtered to attachments of the LiquidacionDetalle
                    // relation type on that movement's ID and Linea; Count and then foreach send
                    // it to the database twice.
                    IQueryable<archivos> archivos = dbContext.archivos.Where(a => a.tipo_relacion == (short)ModeloDatos.Tipos.Enum.AdjuntosRelacionTipo.LiquidacionDetalle && a.id_relacion == det.ID && a.linea_relacion == det.Linea);
                    if (archivos.Count() > 0)
                    {
                        foreach (archivos archivo in archivos)
                        {
                            ComboSeleccionArchivos archivoRes = new ComboSeleccionArchivos();
                            archivoRes.ID = archivo.id;
                            archivoRes.IdRelacion = det.ID;
                            archivoRes.LineaRelacion = det.Linea;
                            // Display text is name.extension - description, so nombre "acta",
                            // extension "pdf" and descripcion "firmada" give "acta.pdf - firmada".
                            string nombreArchivo = string.Format("{0}.{1} - {2}", archivo.nombre, archivo.extension, archivo.descripcion);
                            // A non-blank movement name is appended after the " ç-ç " separator,
                            // so a name "Pago" turns the example above into "acta.pdf - firmada
                            // ç-ç Pago".
                            archivoRes.Nombre = string.IsNullOrWhiteSpace(det.Nombre) ? nombreArchivo : string.Format("{0} ç-ç {1}", nombreArchivo, det.Nombre);
                            archivosRes.Add(archivoRes);
                        }
                    }
                }
            }
            return archivosRes;
        }
        public IList<ComboSeleccionArchivos> ItemsConArchivos(string schema, short tipoRelacion, IList<ComboRelacionesItem> items)
        {
            List<ComboSeleccionArchivos> archivosRes = new List<ComboSeleccionArchivos>();

            using (var dbContext = Modelo.ObtenerContexto(schema))
            {
                foreach (var item in items)
                {
                    // Same as MovimientosConArchivos, but the relation type comes from the caller
                    // instead of being fixed.
                    IQueryable<archivos> archivos = dbContext.archivos.Where(a => a.tipo_relacion == tipoRelacion && a.id_relacion == item.ID && a.linea_relacion == item.Linea);
                    if (archivos.Count() > 0)
                    {
                        foreach (archivos archivo in archivos)
                        {
                            ComboSeleccionArchivos archivoRes = new ComboSeleccionArchivos();
                            archivoRes.ID = archivo.id;
                            archivoRes.IdRelacion = item.ID;
                            archivoRes.LineaRelacion = item.Linea;
                            string nombreArchivo = string.Format("{0}.{1} - {2}", archivo.nombre, archivo.extension, archivo.descripcion);
                            archivoRes.Nombre = string.IsNullOrWhiteSpace(item.Nombre) ? nombreArchivo : string.Format("{0} ç-ç {1}", nombreArchivo, HttpUtility.JavaScriptStringEncode(item.Nombre).Replace(@"\u", "%u"));
                            archivosRes.Add(archivoRes);
                        }
                    }
                }
            }
            return archivosRes;
        }
        public bool MoverArchivosConIncidente(string schema, int idViejo, short lineaVieja, int idNuevo, short lineaNueva)
        {
            try
            {
                using (var dbContext = Modelo.ObtenerContexto(schema))
                {
                    // Selects attachments of the Incidente relation type on the old id and line;
                    // enumerating them loads and tracks the entities, so the reassignments below
                    // are saved.
                    IQueryable<archivos> archivos = dbContext.archivos.Where(a => a.tipo_relacion == (short)ModeloDatos.Tipos.Enum.AdjuntosRelacionTipo.Incidente && a.id_relacion == idViejo && a.linea_relacion == lineaVieja);
                    foreach (archivos archivo in archivos)
                    {
                        archivo.id_relacion = idNuevo;
                        archivo.linea_relacion = lineaNueva;
                    }
                    // One SaveChanges moves every matched row together; with no matches it still
                    // returns true, and any exception returns false.
                    dbContext.SaveChanges();
                    return true;
                }
            }catch(Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
