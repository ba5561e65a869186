/*
 * A flat row of int ids, string codes for unit, period and concept, two dates and six decimals.
 */
using System;

namespace ModeloDatos
{
    public class TUnidadesCbtesParaCobranzas
    {
        public int ID_CBTE { get; set; }
        /// <summary>
        /// ID_CBTE_ORIGEN is nullable while ID_CBTE is not; likewise DT_ALTA is nullable while
        /// DT_EMISION is not.
        /// </summary>
        public int? ID_CBTE_ORIGEN { get; set; }
        public int noLinea { get; set; }
        public int CD_CONSORCIO { get; set; }
        public string ID_UNIDAD { get; set; }
        public string ID_PERIODO { get; set; }
        public string CD_CBTE_CONCEPTO { get; set; }
        public int idConcepto { get; set; }
        public DateTime? DT_ALTA { get; set; }
        public DateTime DT_EMISION { get; set; }
        public decimal VL_TOTAL { get; set; }
        public decimal VL_SALDO { get; set; }
        /// <summary>
        /// The six decimals are stored independently; nothing here derives aPagar or saldoSumado
        /// from the others.
        /// </summary>
        public decimal intereses { get; set; }
        public decimal interesCalculado { get; set; }
        public decimal saldoSumado { get; set; }
        public decimal aPagar { get; set; }
    }
}
