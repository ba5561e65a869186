/*
 * Row of ID_CBTE, provider name, DT_VENCE and VL_SALDO; only NombreProveedor can be null.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class TVencimientoComprobante
    {
        public int ID_CBTE { get; set; }
        public string NombreProveedor { get; set; }
        public DateTime DT_VENCE { get; set; }
        public decimal VL_SALDO { get; set; }
    }
}
