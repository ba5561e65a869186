/*
 * A flat row: Id, Fecha, Descripcion, a decimal Importe and an Aplicado flag that starts false.
 */
using System;

namespace ModeloDatos
{
    public class TMovimientoBancarioSinIdentificar
    {
        public int Id { get; set; }
        public DateTime Fecha { get; set; }
        public string Descripcion { get; set; }
        public decimal Importe { get; set; }
        public bool Aplicado { get; set; }
    }
}
