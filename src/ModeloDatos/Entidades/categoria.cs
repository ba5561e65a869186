/*
 * A category within an administration; its relaciones collection starts as an empty HashSet, so it
 * is not null on a newly built instance.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class categoria
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int id_administracion { get; set; }
        public string nombre { get; set; }

        public virtual ICollection<relaciones> relaciones { get; set; } = new HashSet<relaciones>();
    }
}
