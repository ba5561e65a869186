/*
 * Holds only a Respuestas collection of RespuestaReclamo, null until assigned.
 */
using System.Collections.Generic;
using ModeloDatos.Tipos;

namespace Tipos.Reclamos
{
    public class DataReclamo
    {
        public ICollection<RespuestaReclamo> Respuestas { get; set; }
    }
}
