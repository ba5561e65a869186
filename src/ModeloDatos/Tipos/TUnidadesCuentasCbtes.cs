/*
 * Holds three lists for one response: ComboItemStr units, ComboItem accounts and LineaComprobante
 * entries in Anteriores; each stays null until set.
 */
using System.Collections.Generic;

namespace ModeloDatos.Tipos
{
    public class TUnidadesCuentasCbtes
    {
        public List<ComboItemStr> Unidades { get; set; }
        public List<ComboItem> Cuentas { get; set; }
        public List<LineaComprobante> Anteriores { get; set; }
    }
}
