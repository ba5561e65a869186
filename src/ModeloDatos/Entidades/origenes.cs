/*
 * Entity Framework lookup row with a caller-set id and a name, linked to the conceptos_salariales
 * that refer to it; that set starts empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class origenes
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id { get; set; }
        public string nombre { get; set; }

        public virtual ICollection<conceptos_salariales> conceptos_salariales { get; set; } = new HashSet<conceptos_salariales>();
    }
}
