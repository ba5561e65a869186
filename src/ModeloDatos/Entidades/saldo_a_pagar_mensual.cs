/*
 * Entity Framework row pairing a database-generated id with a recibo_id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class saldo_a_pagar_mensual
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int recibo_id { get; set; }
    }
}
