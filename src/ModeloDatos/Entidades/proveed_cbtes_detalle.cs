/*
 * Entity Framework row keyed by the pair ID_CBTE and NO_LINEA, with nullable amounts, issue and
 * due dates, and a link to its parent proveed_cbtes record.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class proveed_cbtes_detalle
    {
        /// <summary>
        /// Neither key part is generated by the database, so an insert must set ID_CBTE and
        /// NO_LINEA itself. Order makes ID_CBTE the first key column.
        /// </summary>
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ID_CBTE { get; set; }
        [Key, Column(Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int NO_LINEA { get; set; }
        public int? CD_CONSORCIO { get; set; }
        public int? CD_LIQUIDA_SUBRUBRO { get; set; }
        public int CD_PROVEED_DETALLE { get; set; }
        public string DS_CBTE_DETALLE { get; set; }
        public string DS_PERIODO { get; set; }
        public string ID_UNIDAD { get; set; }
        public string NO_CBTE_DETALLE { get; set; }
        public decimal? VL_IMPORTE { get; set; }
        public decimal? VL_SALDO { get; set; }
        public bool anulado { get; set; }
        public DateTime emision { get; set; }
        public DateTime vencimiento { get; set; }

        /// <summary>
        /// ID_CBTE is both the first key part and the foreign key, so every row belongs to one
        /// proveed_cbtes record.
        /// </summary>
        [ForeignKey("ID_CBTE")]
        public virtual proveed_cbtes proveed_cbtes { get; set; }
    }
}
