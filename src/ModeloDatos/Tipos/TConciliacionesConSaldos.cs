/*
 * List of TConciliaciones with three decimal balances. The list is null until assigned, and the
 * balances start at zero.
 */
using System.Collections.Generic;

namespace ModeloDatos.Tipos
{
    public class TConciliacionesConSaldos
    {
        public List<TConciliaciones> Conciliaciones { get; set; }
        public decimal SaldoAnterior { get; set; }
        public decimal SaldoConciliadoAnterior { get; set; }
        public decimal SaldoConciliadoFinal { get; set; }
    }
}
