/*
 * Entity Framework row with an identity id. Its nullable idfila, when set, links to one
 * tgasto_proveedor_relations row exposed as fila.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class tsaldosunidad
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int? idfila { get; set; }

        [ForeignKey("idfila")]
        public virtual tgasto_proveedor_relations fila { get; set; }
    }
}
