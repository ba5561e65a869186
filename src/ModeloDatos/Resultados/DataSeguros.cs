/*
 * Holds a Tipo string together with its list of DetalleSeguros rows.
 */
using System.Collections.Generic;

namespace ModeloDatos
{
    public class DataSeguros
    {
        public string Tipo { get; set; }
        public List<DetalleSeguros> Detalles { get; set; }
    }
}
