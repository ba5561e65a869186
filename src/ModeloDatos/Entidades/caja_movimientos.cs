/*
 * A cash movement row keyed by a database-generated ID_CAJAMOVIM and linked to a receipt, an
 * optional unit and an optional collection point. The unmapped camelCase properties are read-only
 * aliases of the uppercase columns; they are not stored and cannot be set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class caja_movimientos
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID_CAJAMOVIM { get; set; }
        public int ID_RECIBO { get; set; }
        public int? ID_CONSORCIO { get; set; }
        public string ID_PERIODO { get; set; }
        public string ID_UNIDAD { get; set; }
        public int? ID_BOCACOB { get; set; }
        public int tipo { get; set; }
        public int TIPO_DOCUMENTO { get; set; }
        public DateTime FECHA { get; set; }
        public DateTime fecha_pago { get; set; }
        public bool eliminado { get; set; }
        public bool? anulado { get; set; }
        public string descripcion { get; set; }
        public int idCaja { get; set; }
        public int idUsuario { get; set; }
        public int idDoc { get; set; }

        /// <summary>
        /// idMovimiento returns the key ID_CAJAMOVIM, so it reads 0 until the database assigns the
        /// key on insert.
        /// </summary>
        [NotMapped]
        public int idMovimiento { get { return ID_CAJAMOVIM; } }
        [NotMapped]
        public int idRecibo { get { return ID_RECIBO; } }
        [NotMapped]
        public int? idConsorcio { get { return ID_CONSORCIO; } }
        [NotMapped]
        public string idPeriodo { get { return ID_PERIODO; } }
        [NotMapped]
        public string idUnidad { get { return ID_UNIDAD; } }
        [NotMapped]
        public int tipoDoc { get { return TIPO_DOCUMENTO; } }
        [NotMapped]
        public DateTime fecha { get { return FECHA; } }

        [ForeignKey("ID_RECIBO")]
        public virtual recibos recibos { get; set; }
        /// <summary>
        /// ID_UNIDAD is a string, so the key of unidades that it points at must be text as well.
        /// </summary>
        [ForeignKey("ID_UNIDAD")]
        public virtual unidades unidades { get; set; }
        [ForeignKey("ID_BOCACOB")]
        public virtual boca_cobranza boca_cobranza { get; set; }
    }
}
