/*
 * A flat row: IdOrden, FechaActivacion, an int Estado and three decimal totals, all of them
 * non-nullable.
 */
using System;

namespace ModeloDatos
{
    public class TOrdenPago
    {
        public int IdOrden { get; set; }
        public DateTime FechaActivacion { get; set; }
        public int Estado { get; set; }
        public decimal TotalPago { get; set; }
        public decimal TotalComprobantes { get; set; }
        public decimal ACuenta { get; set; }
    }
}
