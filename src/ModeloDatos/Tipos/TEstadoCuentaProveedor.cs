/*
 * Statement line with separate Debe and Haber amounts and a Saldo that the class never computes.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class TEstadoCuentaProveedor
    {
        public DateTime Fecha { get; set; }
        public string Descripcion { get; set; }
        public decimal Debe { get; set; }
        public decimal Haber { get; set; }
        public decimal Saldo { get; set; }
    }
}
