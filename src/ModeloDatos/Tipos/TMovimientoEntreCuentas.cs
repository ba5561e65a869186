/*
 * Transfer row naming origin and destination accounts as text, with an amount and an Anulado flag
 * that defaults to false.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class TMovimientoEntreCuentas
    {
        public int Id { get; set; }
        public DateTime Fecha { get; set; }
        public string CuentaOrigen { get; set; }
        public string CuentaDestino { get; set; }
        public decimal Importe { get; set; }
        public bool Anulado { get; set; }
    }
}
