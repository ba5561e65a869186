/*
 * Entity Framework row with an identity id and an optional idcaja_movimientos. tsaldosunidad rows
 * point to it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class tgasto_proveedor_relations
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int? idcaja_movimientos { get; set; }
    }
}
