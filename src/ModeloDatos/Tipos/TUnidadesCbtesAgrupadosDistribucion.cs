/*
 * Grouped per-unit voucher row, built from a data record by Materialize, which reads each column
 * by name.
 */
using System;
using System.Data;

namespace ModeloDatos.Tipos
{
    public class TUnidadesCbtesAgrupadosDistribucion
    {
        public string ID_UNIDAD { get; set; }
        public string ID_PERIODO { get; set; }
        public int idConcepto { get; set; }
        public string idTipoComprob { get; set; }
        public string CODSEC5 { get; set; }
        public decimal VL_TOTAL { get; set; }
        public decimal VL_EFECTIVO_RECIBO { get; set; }

        /// <summary>
        /// Null handling differs by type. Convert.ToString turns DBNull into an empty string. The
        /// numeric columns are checked first so that DBNull becomes 0, because Convert.ToInt32 and
        /// Convert.ToDecimal would throw InvalidCastException on DBNull.
        /// </summary>
        public static TUnidadesCbtesAgrupadosDistribucion Materialize(IDataRecord record)
        {
            return new TUnidadesCbtesAgrupadosDistribucion
            {
                ID_UNIDAD = Convert.ToString(record["ID_UNIDAD"]),
                ID_PERIODO = Convert.ToString(record["ID_PERIODO"]),
                idConcepto = record["idConcepto"] == DBNull.Value ? 0 : Convert.ToInt32(record["idConcepto"]),
                idTipoComprob = Convert.ToString(record["idTipoComprob"]),
                CODSEC5 = Convert.ToString(record["CODSEC5"]),
                VL_TOTAL = record["VL_TOTAL"] == DBNull.Value ? decimal.Zero : Convert.ToDecimal(record["VL_TOTAL"]),
                VL_EFECTIVO_RECIBO = record["VL_EFECTIVO_RECIBO"] == DBNull.Value ? decimal.Zero : Convert.ToDecimal(record["VL_EFECTIVO_RECIBO"])
            };
        }
    }
}
