/*
 * Entity Framework row with a database-generated ID_CBTE. It holds text codes, nullable
 * CD_CONSORCIO and ID_UNIDAD references, dates, an LG_ANULADO flag, and nullable total and
 * balance.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class unidades_cbtes
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID_CBTE { get; set; }
        public string CD_CBTE { get; set; }
        public string CD_CBTE_CONCEPTO { get; set; }
        public int? CD_CONSORCIO { get; set; }
        public string ID_UNIDAD { get; set; }
        public string ID_PERIODO { get; set; }
        public string CD_USUARIO_ALTA { get; set; }
        public string DS_CBTE_DETALLE { get; set; }
        public DateTime? DT_ALTA { get; set; }
        public DateTime? DT_EMISION { get; set; }
        public DateTime? DT_VENCE { get; set; }
        /// <summary>
        /// Unlike the nullable references, ID_CBTE_ORIGEN is a plain int, so an unset value is
        /// stored as 0.
        /// </summary>
        public int ID_CBTE_ORIGEN { get; set; }
        public bool LG_ANULADO { get; set; }
        public string TP_INGRESO { get; set; }
        public decimal? VL_TOTAL { get; set; }
        public decimal? VL_SALDO { get; set; }
        public int? idConcepto { get; set; }
    }
}
