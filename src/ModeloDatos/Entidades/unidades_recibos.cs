/*
 * Entity Framework line of a unidades_recibo, keyed by ID_RECIBO and noLinea. It carries idCbte,
 * period codes, ID_CAJA, LG_ANULADO and LG_IMPRESO flags, nullable total, on-account and balance
 * amounts, and a non-null interes.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class unidades_recibos
    {
        /// <summary>
        /// Both key parts come from the code. noLinea numbers the lines within one ID_RECIBO, and a
        /// repeated pair fails on insert.
        /// </summary>
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ID_RECIBO { get; set; }
        [Key, Column(Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short noLinea { get; set; }
        public int idCbte { get; set; }
        public string CD_CBTE_CONCEPTO { get; set; }
        public int? CD_CONSORCIO { get; set; }
        public string ID_UNIDAD { get; set; }
        public string CD_USUARIO_ALTA { get; set; }
        public DateTime? DT_ALTA { get; set; }
        public DateTime? DT_EMISION { get; set; }
        public short? ID_CAJA { get; set; }
        public string ID_PERIODO_CAJA { get; set; }
        public string ID_PERIODO_CONSORCIO { get; set; }
        public bool LG_ANULADO { get; set; }
        public bool LG_IMPRESO { get; set; }
        public decimal? VL_TOTAL { get; set; }
        public decimal? VL_ACUENTA { get; set; }
        public decimal? VL_SALDO { get; set; }
        public decimal interes { get; set; }

        /// <summary>
        /// ID_RECIBO is both the first key part and the link to the header.
        /// </summary>
        [ForeignKey("ID_RECIBO")]
        public virtual unidades_recibo unidades_recibo { get; set; }
    }
}
