/*
 * Due-date row: string ID_VALOR, number, bank name, DT_VENCE and amount; the value-type members
 * cannot be null.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class TVencimientoCheque
    {
        public string ID_VALOR { get; set; }
        public int NO_VALOR { get; set; }
        public string NombreBanco { get; set; }
        public DateTime DT_VENCE { get; set; }
        public decimal VL_IMPORTE { get; set; }
    }
}
