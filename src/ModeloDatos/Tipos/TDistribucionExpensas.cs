/*
 * Bundle of group and concept lists, dictionary-based TLineaDistribucion rows, and period, config
 * and concept entities. Every reference starts null, and expensa starts at zero.
 */
using System.Collections.Generic;

namespace ModeloDatos.Tipos
{
    public class TDistribucionExpensas
    {
        public List<ComboItem> Grupos { get; set; }
        public List<ComboItem> Conceptos { get; set; }
        public List<TLineaDistribucion> Lineas { get; set; }
        public periodos Periodo { get; set; }
        public consorcios_config Config { get; set; }
        public List<conceptosfacturacion> ConceptosDB { get; set; }
        public decimal expensa { get; set; }
    }
}
