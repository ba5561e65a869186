/*
 * Loads all units of one consortium ordered by ID_UNIDAD, through a context the caller passes in
 * and disposes.
 */
using System.Collections.Generic;
using System.Linq;
using ModeloDatos;

namespace ServicioDatos.Azure
{
    public partial class Service
    {
        /// <summary>
        /// Todas las unidades del consorcio, por ID_UNIDAD
        /// </summary>
        private static List<unidades> CargarUnidadesDeConsorcio(ModeloDatosContext contexto, int idConsorcio)
        {
            // ToList runs the query immediately; a consortium with no units yields an empty list.
            return contexto.unidades.Where(u => u.CD_CONSORCIO == idConsorcio).OrderBy(u => u.ID_UNIDAD).ToList();
        }
    }
}
