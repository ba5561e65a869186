/*
 * A dated row with Cuenta, Descripcion and separate decimal Ingreso and Egreso columns.
 */
using System;

namespace ModeloDatos
{
    public class TReporteCuentasContables
    {
        public DateTime Fecha { get; set; }
        public string Cuenta { get; set; }
        public string Descripcion { get; set; }
        public decimal Ingreso { get; set; }
        public decimal Egreso { get; set; }
    }
}
