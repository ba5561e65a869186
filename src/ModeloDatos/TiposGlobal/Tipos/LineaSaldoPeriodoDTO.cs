/*
 * Row of a period balance: detail, period, issue date and decimal interest, total, balance and
 * capital amounts, with VL_TOTAL mirroring Total.
 */
using System;

namespace Tipos.Tipos
{
    public class LineaSaldoPeriodoDTO
    {
        public string Detalle { get; set; }
        public string Periodo { get; set; }
        public DateTime FechaEmision { get; set; }
        public decimal InteresAnterior { get; set; }
        public decimal Interes { get; set; }
        public decimal Total { get; set; }
        public decimal Saldo { get; set; }
        public decimal SaldoCapital { get; set; }

        // The voucher total under its column name.
        public decimal VL_TOTAL
        {
            // Read-only alias with no setter, so writes go to Total: Total = 150 makes VL_TOTAL
            // 150.
            get { return Total; }
        }
    }
}
