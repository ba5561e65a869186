/*
 * Serves attachment and bank data for a tenant schema, and each method opens its own context
 * through Modelo.ObtenerContexto and disposes it on return. ListadoArchivos filters attachments in
 * the database, then describes each one by querying the record it is related to. It filters by
 * consortium only after that, because the consortium is known only once those queries have run.
 * The cobranza-file methods load, list and update archivos_cobranzas rows, and the update finds
 * its row by file name. GuardarBanco inserts or overwrites a bank by its code, and
 * BancosCuentasCombos builds bank-account combo items with optional sentinel entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Transactions;
using System.Web;
using System.Web.Hosting;

using Npgsql;

using NLog;

using ModeloDatos;
using ModeloDatos.Tipos;
using ModeloDatos.Tipos.Enum;

using ServicioDatos.Azure.Code;

using EFExtensions;

using Newtonsoft.Json;

namespace ServicioDatos.Azure
{
    public partial class Service : IService
    {
        public IList<ArchivosParaListado> ListadoArchivos(string schema, short tipoRelacion, int idUsuario, int idConsorcio, DateTime fechaDesde, DateTime fechaHasta, string nombre, string extension, string descripcion)
        {
            // The es-AR culture on the current thread shapes the text built below, such as the
            // amount written with movdet.importe.ToString() in a liquidation description.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("es-AR");

            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // fechaHasta is used as given, time included, so a midnight value excludes files
                // from later that day. A tipoRelacion or idUsuario of 0 or less leaves that
                // condition out, and so does an empty text filter. Text filters match against the
                // lower-cased column.
                var archivos = contexto.archivos
                                .Where(archi => archi.fecha >= fechaDesde && archi.fecha <= fechaHasta

                                && (tipoRelacion > 0 ? archi.tipo_relacion == tipoRelacion : true)
                                && (idUsuario > 0 ? archi.id_usuario == idUsuario : true)

                                && (nombre.Length > 0 ? archi.nombre.ToLower().Contains(nombre) : true)
                                && (extension.Length > 0 ? archi.extension.ToLower().Contains(extension) : true)
                                && (descripcion.Length > 0 ? archi.descripcion.ToLower().Contains(descripcion) : true)
                                )
                                .OrderBy(archi => archi.tipo_relacion)
                                .ThenBy(archi => archi.id_relacion)
                                .ThenBy(archi => archi.id);

                // The user name comes from a subquery per row. The relation and consortium fields
                // start as placeholders (empty text, IdConsorcio -1) for the loop below to fill.
                var listado = archivos.Select(archi => new ArchivosParaListado()
                {
                    ID = archi.id,
                    TipoRelacion = archi.tipo_relacion,
                    IdRelacion = (int)archi.id_relacion,
                    LineaRelacion = (short)archi.linea_relacion,
                    NombreTipoRelacion = "",
                    Nombre = archi.nombre + "." + archi.extension,
                    Descripcion = archi.descripcion,
                    DescripcionRelacion = "",
                    Fecha = archi.fecha,
                    IdUsuario = archi.id_usuario,
                    NombreUsuario = contexto.usuarios.FirstOrDefault(u => u.ID_USUARIO == archi.id_usuario).DS_USUARIO,
                    IdConsorcio = -1,
                    NombreConsorcio = ""
                })
                .ToList();

                // Each attachment costs one or more extra queries, chosen by its relation type.
                // When the related record is not found, the placeholders stay as they are.
                foreach (var archi in listado)
                {
                    switch (archi.TipoRelacion)
                    {
                        case (short)AdjuntosRelacionTipo.Incidente: //Incidente
                            archi.NombreTipoRelacion = "Incidente";
                            // Incident attachments point at one line of an incident, given by
                            // IdRelacion and LineaRelacion, and the consortium comes from that
                            // line.
                            var incidente = contexto.incidente_detalle.FirstOrDefault(i => i.id_incidente == archi.IdRelacion && i.linea == archi.LineaRelacion);
                            if (incidente != null)
                            {
                                archi.DescripcionRelacion = string.Format("{0}-{1} - {2}", incidente.id_incidente, incidente.linea, incidente.descripcion);
                                var consorcio = contexto.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == incidente.id_consorcio);
                                if (consorcio != null)
                                {
                                    archi.IdConsorcio = consorcio.CD_CONSORCIO;
                                    archi.NombreConsorcio = string.Format("{0}-{1}", consorcio.CD_CONSORCIO, consorcio.DS_CONSORCIO_NOMBRE);
                                }
                            }
                            break;
                        case (short)AdjuntosRelacionTipo.LiquidacionDetalle: //Liquidación
                            archi.NombreTipoRelacion = "Liquidación";
                            var movdet = contexto.movimientos_detalle.FirstOrDefault(m => m.idMovimiento == archi.IdRelacion && m.nroLinea == archi.LineaRelacion);
                            if (movdet != null)
                            {
                                // The text after the account name is the line's own description
                                // when it is not blank. Otherwise it is the provider's name when
                                // idProveedor > 0, and otherwise the amount prefixed with $ in the
                                // es-AR format.
                                archi.DescripcionRelacion = string.Format("{0}-{1} - {2}: {3}", movdet.idMovimiento, movdet.nroLinea, contexto.cuentas.FirstOrDefault(c => c.CD_LIQUIDA_SUBRUBRO == movdet.idSubrubro).DS_LIQUIDA_SUBRUBRO, (!string.IsNullOrWhiteSpace(movdet.descripcion) ? movdet.descripcion : (movdet.idProveedor > 0 ? contexto.proveed.FirstOrDefault(p => p.CD_PROVEEDOR == movdet.idProveedor).DS_PROVEED_NOMBRE : "$" + movdet.importe.ToString())));
                                var consorcio = contexto.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == movdet.idConsorcio);
                                if (consorcio != null)
                                {
                                    archi.IdConsorcio = consorcio.CD_CONSORCIO;
                                    archi.NombreConsorcio = string.Format("{0}-{1}", consorcio.CD_CONSORCIO, consorcio.DS_CONSORCIO_NOMBRE);
                                }
                            }
                            break;
                        case (short)AdjuntosRelacionTipo.Consorcio: //Consorcio
                            archi.NombreTipoRelacion = "Consorcio";
                            var consor = contexto.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == archi.IdRelacion);
                            if (consor != null)
                            {
                                archi.DescripcionRelacion = string.Format("{0}-{1}", consor.CD_CONSORCIO, consor.DS_CONSORCIO_NOMBRE);
                                archi.IdConsorcio = consor.CD_CONSORCIO;
                                archi.NombreConsorcio = string.Format("{0}-{1}", consor.CD_CONSORCIO, consor.DS_CONSORCIO_NOMBRE);
                            }
                            break;
                        case (short)AdjuntosRelacionTipo.Unidad: //Unidad
                            archi.NombreTipoRelacion = "Unidad";
                            // Unit ids are the consortium and unit numbers zero-padded, so
                            // IdRelacion 5 with LineaRelacion 12 gives "05-012".
                            var idUnidad = string.Format("{0:00}-{1:000}", archi.IdRelacion, archi.LineaRelacion);
                            var unidad = contexto.unidades.FirstOrDefault(u => u.ID_UNIDAD == idUnidad);
                            if (unidad != null)
                            {
                                archi.DescripcionRelacion = string.Format("{0} - {1}{2}, {3}", idUnidad, unidad.DS_PISO, unidad.DS_LETRA, unidad.DS_LIQUIDACION_NOMBRE);
                                // For units the consortium is IdRelacion itself, which is the
                                // first part of the unit id.
                                var consorcio = contexto.consorcios.FirstOrDefault(c => c.CD_CONSORCIO == archi.IdRelacion);
                                if (consorcio != null)
                                {
                                    archi.IdConsorcio = consorcio.CD_CONSORCIO;
                                    archi.NombreConsorcio = string.Format("{0}-{1}", consorcio.CD_CONSORCIO, consorcio.DS_CONSORCIO_NOMBRE);
                                }
                            }
                            break;
                        case (short)AdjuntosRelacionTipo.Proveedor: //Proveedor
                            archi.NombreTipoRelacion = "Proveedor";
                            var proveedor = contexto.proveed.FirstOrDefault(p => p.CD_PROVEEDOR == archi.IdRelacion);
                            if (proveedor != null)
                            {
                                // Provider attachments never get a consortium, so they drop out
                                // whenever idConsorcio filters the list.
                                archi.DescripcionRelacion = string.Format("{0}", proveedor.DS_PROVEED_NOMBRE);
                            }
                            break;
                        default:
                            // Unknown relation types are still listed, with no description and no
                            // consortium.
                            archi.NombreTipoRelacion = "Otro";
                            break;
                    }
                }

                // The consortium filter has to wait until here because IdConsorcio is set only in
                // the loop. With any idConsorcio from 0 up, rows still at -1 are excluded.
                return (idConsorcio > -1) ? listado.Where(a => a.IdConsorcio == idConsorcio).ToList() : listado;
            }
        }

        

        #region Archivos cobranzas
        public archivos_cobranzas CargarArchivoCobranza(string schema, int idArchivo)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Returns null when no row has that id.
                return contexto.archivos_cobranzas.FirstOrDefault(a => a.id == idArchivo);
            }
        }


        public archivos_cobranzas CargarArchivoCobranzaPorNombre(string schema, string nombre)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                return contexto.archivos_cobranzas.FirstOrDefault(a => a.nombre == nombre);
            }
        }


        /// <summary>
        /// The row is found by nombre. An estado or condicion of -1 or less leaves that field as it
        /// is, and setting estado also stamps fecha_aplicacion with the current time. A finalizado
        /// of false never clears a file that is already finished.
        /// </summary>
        public bool ActualizarEstadoArchivoCobranza(string schema, int id, string nombre, int estado, int condicion, bool finalizado)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                var archivo = contexto.archivos_cobranzas.FirstOrDefault(a => a.nombre == nombre);
                if (archivo != null)
                {
                    if (estado > -1)
                    {
                        archivo.estado_aplicacion = estado;
                        archivo.fecha_aplicacion = DateTime.Now;
                    }
                    if (condicion > -1)
                    {
                        archivo.condicion_archivo = condicion;
                    }
                    if (finalizado)
                    {
                        archivo.finalizado = true;
                        archivo.fecha_fin = DateTime.Now;
                    }
                    contexto.SaveChanges();
                    return true;
                }
            }
            // false means no file with that name exists, and nothing is saved.
            return false;
        }


        public IList<archivos_cobranzas> ObtenerListadoArchivosCobranza(string schema, int estado, bool incluirFinalizados)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // An estado of 0 or more matches exactly, -2 matches any state above 0, and any
                // other negative value matches all. A null finalizado counts as not finished.
                return contexto.archivos_cobranzas
                        .Where(a => (estado >= 0 ? a.estado_aplicacion == estado : (estado == -2 ? a.estado_aplicacion > 0 : true)) &&
                        (incluirFinalizados ? true : a.finalizado != true))
                        .ToList();
            }
        }


        public IList<archivos_cobranzas> ObtenerArchivosCobranzas(string schema, int estado, bool incluirFinalizados, DateTime desde, DateTime hasta)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Same day range as in the annulment listing: from the start of desde up to, but
                // not including, the start of the day after hasta.
                desde = desde.Date;
                hasta = hasta.AddDays(1).Date;
                var listado = contexto.archivos_cobranzas
                        .Where(a => a.fecha >= desde && a.fecha < hasta && (estado >= 0 ? a.estado_aplicacion == estado : (estado == -2 ? a.estado_aplicacion > 0 : true)) &&
                        (incluirFinalizados ? true : a.finalizado != true));
                // archivo is set to null on every entity of this first materialization. No
                // SaveChanges follows, so the stored rows keep their content.
                foreach (var item in listado.ToList())
                {
                    item.archivo = null;
                }

                return listado.ToList();
            }
        }
        #endregion

        #region Datos bancarios
        public bool GuardarBanco(string schema, bancos banco)
        {
            try
            {
                using (var contexto = Modelo.ObtenerContexto(schema))
                {
                    // Upsert by CD_BANCO: a new code adds the entity that was passed in, and an
                    // existing one gets its scalar values overwritten by SetValues.
                    var banc = contexto.bancos.FirstOrDefault(b => b.CD_BANCO == banco.CD_BANCO);
                    if (banc == null)
                    {
                        contexto.bancos.Add(banco);
                    }
                    else
                    {
                        contexto.Entry(banc).CurrentValues.SetValues(banco);
                    }
                    contexto.SaveChanges();
                    return true;
                }
            }
            catch
            {
                // Any exception, whether from the lookup or the save, reaches the caller only as
                // false.
                return false;
            }
        }


        public bancos CargarBanco(string schema, string codigo)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Returns null when no bank has that code.
                return contexto.bancos.FirstOrDefault(b => b.CD_BANCO == codigo);
            }
        }


        public IList<ComboItem> BancosCuentasCombos(string schema, bool mostrarTodas, bool mostrarNinguna)
        {
            using (var contexto = Modelo.ObtenerContexto(schema))
            {
                // Annulled accounts are kept in the list with Activo false, not left out.
                var combos = contexto.bancos_cuentas.Select(cuenta => new ComboItem()
                {
                    Activo = !cuenta.LG_ANULADO,
                    ID = cuenta.CD_BANCO_CUENTA,
                    Nombre = cuenta.DS_BANCO_CUENTA_NOMBRE
                }).ToList();
                if (mostrarTodas)
                {
                    // [Todas] carries the sentinel ID -1 and is always active.
                    combos.Insert(0, new ComboItem()
                    {
                        Activo = true,
                        Nombre = "[Todas]",
                        ID = -1
                    });
                }
                if (mostrarNinguna)
                {
                    // This is inserted at 0 after [Todas], so with both flags set the list starts
                    // with [Ninguna] (-2), then [Todas] (-1), then the accounts.
                    combos.Insert(0, new ComboItem()
                    {
                        Activo = true,
                        Nombre = "[Ninguna]",
                        ID = -2
                    });
                }
                return combos;
            }
        }
        #endregion
    }
}
