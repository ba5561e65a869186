/*
 * A flat row of ints, decimals and a date; unset value fields read as zero or DateTime.MinValue.
 */
using System;

namespace ModeloDatos
{
    public class TDetalleComprobanteProveedor
    {
        public int ID_CBTE { get; set; }
        public int NO_LINEA { get; set; }
        public int CD_CONSORCIO { get; set; }
        public int CD_PROVEED_DETALLE { get; set; }
        public int CD_LIQUIDA_SUBRUBRO { get; set; }
        /// <summary>
        /// ID_UNIDAD is a string, the only field here that starts null.
        /// </summary>
        public string ID_UNIDAD { get; set; }
        public DateTime fecha { get; set; }
        public decimal VL_SALDO { get; set; }
        public decimal pagar { get; set; }
        public int tipoPago { get; set; }
    }
}
