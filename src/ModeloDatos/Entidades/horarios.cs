/*
 * Entity Framework row for a horario under a generated id, bound to one relaciones row through
 * id_relacion.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class horarios
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int id_relacion { get; set; }

        [ForeignKey("id_relacion")]
        public virtual relaciones relaciones { get; set; }
    }
}
