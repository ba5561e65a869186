/*
 * Unit account summary line with an emission date, description, amount and stored Saldo.
 * DT_EMISION is non-nullable and defaults to DateTime.MinValue.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class TResumenCuentaUnidades
    {
        public string ID_UNIDAD { get; set; }
        public string ID_PERIODO { get; set; }
        public DateTime DT_EMISION { get; set; }
        public string Descripcion { get; set; }
        public decimal Importe { get; set; }
        public decimal Saldo { get; set; }
    }
}
