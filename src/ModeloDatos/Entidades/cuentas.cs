/*
 * Entity Framework row for a cuenta keyed by subrubro code and consorcio together, carrying
 * display flags, account id and number, optional type and rubro codes, and an annulled flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class cuentas
    {
        /// <summary>
        /// Key parts are taken in this order, subrubro then idConsorcio, and both are set by the
        /// caller, so the same subrubro code can repeat across consorcios.
        /// </summary>
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int CD_LIQUIDA_SUBRUBRO { get; set; }
        [Key, Column(Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int idConsorcio { get; set; }
        public string DS_LIQUIDA_SUBRUBRO { get; set; }
        public bool LG_LIQ_TOTAL_SUBRUBRO { get; set; }
        public bool LG_LIQ_TOTAL_PROVEEDOR { get; set; }
        public bool LG_LIQ_MOSTRAR_CBTE { get; set; }
        public int ID_CUENTA { get; set; }
        public string NUMERO_CUENTA { get; set; }
        public int? CD_TIPO_CUENTA { get; set; }
        public int? CD_LIQUIDA_RUBRO { get; set; }
        public bool LG_ANULADO { get; set; }
    }
}
