/*
 * Entity Framework row for a proveedor comprobante holding type and concept codes, payment
 * condition, optional proveedor, number, dates of creation, issue and due, the loading user, an
 * annulled flag, and optional total and balance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class proveed_cbtes
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID_CBTE { get; set; }
        public string CD_CBTE { get; set; }
        public string CD_CBTE_CONCEPTO { get; set; }
        public string CD_CONDICION_PAGO { get; set; }
        /// <summary>
        /// CD_PROVEEDOR is nullable, so a comprobante may be stored with no proveedor.
        /// </summary>
        public int? CD_PROVEEDOR { get; set; }
        public string NO_CBTE { get; set; }
        public DateTime? DT_ALTA { get; set; }
        public DateTime? DT_EMISION { get; set; }
        public DateTime? DT_VENCE { get; set; }
        public int ID_USUARIO_ALTA { get; set; }
        public bool LG_ANULADO { get; set; }
        public decimal? VL_TOTAL { get; set; }
        public decimal? VL_SALDO { get; set; }

        /// <summary>
        /// Detail lines start as an empty set, not null.
        /// </summary>
        public virtual ICollection<proveed_cbtes_detalle> proveed_cbtes_detalle { get; set; } = new HashSet<proveed_cbtes_detalle>();
    }
}
