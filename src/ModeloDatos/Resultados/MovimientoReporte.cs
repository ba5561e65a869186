/*
 * A flat row of Id, Fecha, four text fields, a nullable Anulado and a decimal Total.
 */
using System;

namespace ModeloDatos
{
    public class MovimientoReporte
    {
        public int Id { get; set; }
        public DateTime Fecha { get; set; }
        public string Tipo { get; set; }
        public string Descripcion { get; set; }
        public string Caja { get; set; }
        public string Usuario { get; set; }
        public bool? Anulado { get; set; }
        public decimal Total { get; set; }
    }
}
