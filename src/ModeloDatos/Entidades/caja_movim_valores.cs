/*
 * One value line inside a cash movement: it points to a movimientos row through ID_MOVIM, to a
 * caja_movimientos row through ID_CAJAMOVIM and, optionally, to an account identified by the pair
 * ID_CUENTA and ID_CONSORCIO.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class caja_movim_valores
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int ID_MOVIM { get; set; }
        public string ID_VALOR { get; set; }
        public string CD_VALOR { get; set; }
        public string CD_BANCO { get; set; }
        public decimal CD_BANCO_CUENTA { get; set; }
        public int NO_VALOR { get; set; }
        public string DS_TITULAR { get; set; }
        public decimal VL_IMPORTE { get; set; }
        public DateTime? DT_EMISION { get; set; }
        public DateTime? DT_VENCE { get; set; }
        public short? ID_CAJA { get; set; }
        public int id_cheque { get; set; }
        public bool conciliado { get; set; }
        public string comentario { get; set; }
        public int ID_CAJAMOVIM { get; set; }
        /// <summary>
        /// Order 0 and 1 place ID_CUENTA before ID_CONSORCIO, matching the order of the two names
        /// in the ForeignKey attribute for cuentas.
        /// </summary>
        [Column(Order = 0)]
        public int? ID_CUENTA { get; set; }
        [Column(Order = 1)]
        public int? ID_CONSORCIO { get; set; }
        public decimal IMPORTE { get; set; }

        /// <summary>
        /// A lowercase read-only alias of IMPORTE that is not stored; it follows IMPORTE, while
        /// VL_IMPORTE is a separate column.
        /// </summary>
        [NotMapped]
        public decimal importe { get { return IMPORTE; } }

        [ForeignKey("ID_MOVIM")]
        public virtual movimientos movimientos { get; set; }
        [ForeignKey("ID_CAJAMOVIM")]
        public virtual caja_movimientos caja_movimientos { get; set; }
        [ForeignKey("ID_CUENTA,ID_CONSORCIO")]
        public virtual cuentas cuentas { get; set; }
    }
}
