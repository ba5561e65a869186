using System;
using System.Collections.Generic;
using System.Linq;
using ModeloDatos;
using ModeloDatos.Tipos;

namespace ServicioDatos.Azure
{
    public partial class Service
    {
        #region Incidentes
        /// <summary>
        /// Lista los detalles de incidentes que cumplen con los filtros indicados (los mismos de CambiarVencimientoIncidentes)
        /// </summary>
        /// <param name="schema">Esquema a usar</param>
        /// <param name="idConsorcio">Consorcio seleccionado (-1 para Todos)</param>
        /// <param name="idResponsable">Responsable seleccionado (-1 para Todos)</param>
        /// <param name="idAsigno">Asignado seleccionado (-1 para Todos)</param>
        /// <param name="estado">Estado seleccionado (-1 para Todos, -2 para En Proceso)</param>
        /// <param name="tipo">Tipo seleccionado (-1 para Todos)</param>
        /// <param name="idProveedor">Proveedor seleccionado (-1 para Todos)</param>
        /// <param name="fechaDesde">Vencimiento desde (DateTime.MinValue sin límite)</param>
        /// <param name="fechaHasta">Vencimiento hasta (DateTime.MaxValue sin límite)</param>
        /// <param name="urgencia">Solo los incidentes urgentes</param>
        /// <param name="idUnidad">Unidad seleccionada ("00-000" para Todas)</param>
        /// <param name="idAdministracion">Administración de los incidentes</param>
        public IList<Incidente> ListadoIncidentes(string schema, int idConsorcio, int idResponsable, int idAsigno, short estado, short tipo,
            int idProveedor, DateTime fechaDesde, DateTime fechaHasta, bool urgencia, string idUnidad, int idAdministracion)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                short _estado = (short)(estado == -2 ? -1 : estado);
                var detalles = contexto.incidente_detalle.Where(detalle => detalle.id_administracion == idAdministracion
                            && (idConsorcio > -1 ? detalle.id_consorcio == idConsorcio : true)
                            && (idResponsable > -1 ? detalle.id_responsable == idResponsable || detalle.id_responsable == -1 : true)
                            && (idAsigno > -1 ? detalle.id_asigno == idAsigno : true)
                            && (idUnidad != null && idUnidad != "00-000" ? detalle.id_unidad == idUnidad : true)
                            && (idProveedor > -1 ? detalle.id_proveedor == idProveedor : true)
                            && (fechaDesde != DateTime.MinValue ? detalle.vencimiento >= fechaDesde : true)
                            && (fechaHasta != DateTime.MaxValue ? detalle.vencimiento <= fechaHasta : true)
                            && (_estado > -1 ? detalle.id_estado == _estado : true)
                            && (estado == -2 ? (detalle.id_estado == 1 || detalle.id_estado == 2) : true)
                            && (tipo > -1 ? detalle.id_tipo == tipo : true));
                return IncidentesDe(detalles, contexto.incidente.Where(incidente => urgencia ? incidente.urgencia : true))
                    .OrderBy(i => i.Vencimiento).ThenBy(i => i.Id).ThenBy(i => i.Linea).ToList();
            }
        }

        /// <summary>
        /// Carga las líneas de un incidente (todas si linea es -1), en el formato que recibe GuardarIncidente
        /// </summary>
        public IList<Incidente> CargarIncidente(string schema, int id, int linea)
        {
            using (ModeloDatosContext contexto = Modelo.ObtenerContexto(schema))
            {
                return IncidentesDe(contexto.incidente_detalle.Where(detalle => detalle.id_incidente == id && (linea > -1 ? detalle.linea == linea : true)), contexto.incidente)
                    .OrderBy(i => i.Linea).ToList();
            }
        }

        // Each incident line with its incident's description.
        private static IQueryable<Incidente> IncidentesDe(IQueryable<incidente_detalle> detalles, IQueryable<incidente> incidentes)
        {
            return from detalle in detalles
                   join incidente in incidentes on detalle.id_incidente equals incidente.id
                   select new Incidente
                   {
                       Id = detalle.id_incidente,
                       Linea = detalle.linea,
                       EncabezadoDescripcion = incidente.descripcion,
                       IdResponsable = detalle.id_responsable,
                       IdAsigno = detalle.id_asigno,
                       IdConsorcio = detalle.id_consorcio,
                       IdUnidad = detalle.id_unidad,
                       IdProveedor = detalle.id_proveedor,
                       IdTipo = detalle.id_tipo,
                       IdEstado = detalle.id_estado,
                       Alta = detalle.fecha,
                       Vencimiento = detalle.vencimiento,
                       Descripcion = detalle.descripcion,
                       Importe = detalle.importe
                   };
        }
        #endregion
    }
}
