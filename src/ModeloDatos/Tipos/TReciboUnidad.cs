/*
 * One receipt row for a unit: receipt id, unit id and name, date, concept text and amount.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class TReciboUnidad
    {
        public int IdRecibo { get; set; }
        public string IdUnidad { get; set; }
        public string NombreUnidad { get; set; }
        public DateTime Fecha { get; set; }
        public string Concepto { get; set; }
        public decimal Importe { get; set; }
    }
}
