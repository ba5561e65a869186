/*
 * Entity Framework row linking an orden to one line of a comprobante by type, id and line, with
 * the amount applied and the comprobante balance.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class ordenes_comprobantes
    {
        /// <summary>
        /// Four-part key in this order, so a given comprobante line can appear at most once per
        /// orden.
        /// </summary>
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id_orden { get; set; }
        [Key, Column(Order = 1)]
        public short tipo_cbte { get; set; }
        [Key, Column(Order = 2), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id_cbte { get; set; }
        [Key, Column(Order = 3)]
        public short linea_cbte { get; set; }
        public decimal importe { get; set; }
        public decimal saldo_cbte { get; set; }
    }
}
