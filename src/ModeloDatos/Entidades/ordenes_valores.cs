/*
 * Entity Framework row for a valor within an orden, keyed by orden id and valor string, with a
 * bank account, an amount and a holder.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class ordenes_valores
    {
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id_orden { get; set; }
        [Key, Column(Order = 1)]
        public string id_valor { get; set; }
        public int id_banco_cuenta { get; set; }
        public decimal importe { get; set; }
        public string titular { get; set; }
    }
}
