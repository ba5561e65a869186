/*
 * Entity Framework row defining a liquida group within a consorcio. It holds a text code, a
 * reference code, a description, annulled and secondary flags, distribution and ordering numbers,
 * and a rounding amount and type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class liquida_grupos
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int CD_CONSORCIO { get; set; }
        public string CD_LIQUIDA_GRUPO { get; set; }
        public int CD_LIQUIDA_GRUPO_REF { get; set; }
        public string DS_LIQUIDA_GRUPO { get; set; }
        public bool LG_ANULADO { get; set; }
        public bool LG_SECUNDARIO { get; set; }
        public int NO_DIS_SUBRUBRO { get; set; }
        public int NO_DIS_UNIDAD { get; set; }
        public int? NO_ORDEN { get; set; }
        public int NO_ORDEN_CALCULO { get; set; }
        /// <summary>
        /// principal is a nullable flag, so a row may leave it unset, which is distinct from false.
        /// </summary>
        public bool? principal { get; set; }
        public int QT_REDONDEO { get; set; }
        public string TP_REDONDEO { get; set; }
    }
}
