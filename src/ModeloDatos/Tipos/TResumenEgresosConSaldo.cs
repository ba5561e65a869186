/*
 * Groups four result lists: expenses, balances, income totals and income detail. Each list is null
 * until assigned.
 */
using System.Collections.Generic;

namespace ModeloDatos.Tipos
{
    public class TResumenEgresosConSaldo
    {
        public List<TSelectResumenEgresos> Egresos { get; set; }
        public List<TSaldoPeriodo> Saldos { get; set; }
        public List<TIngresosConsorcioPeriodo> Ingresos { get; set; }
        public List<TSelectResumenIngresos> ListaIngresos { get; set; }
    }
}
