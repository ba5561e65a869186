using System;

namespace ModeloDatos.Tipos
{
    public class LineaMovimientoEntreCuentas
    {
        public string Id { get; set; }
        // "EF" cash, "EC" cheque in portfolio, "CH" received cheque, "BD" bank deposit.
        public string Tipo { get; set; }
        // Cash box for "EF" lines, bank account for "BD" lines.
        public int? Caja { get; set; }
        public string Banco { get; set; }
        public string Numero { get; set; }
        public int IdCheque { get; set; }
        public string Titular { get; set; }
        public DateTime Vencimiento { get; set; }
        public decimal Monto { get; set; }
    }
}
