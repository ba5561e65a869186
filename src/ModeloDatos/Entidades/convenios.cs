/*
 * Entity Framework row for a numbered convenio within an administración, flagged active or not,
 * tied to one sindicatos row and to many conceptos_salariales.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class convenios
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public string numero { get; set; }
        public int id_sindicato { get; set; }
        public bool activo { get; set; }
        public int id_administracion { get; set; }

        /// <summary>
        /// The sindicatos navigation loads the row whose key equals id_sindicato.
        /// </summary>
        [ForeignKey("id_sindicato")]
        public virtual sindicatos sindicatos { get; set; }
        /// <summary>
        /// Starts as an empty set, so items can be added to a new convenio without a null check.
        /// </summary>
        public virtual ICollection<conceptos_salariales> conceptos_salariales { get; set; } = new HashSet<conceptos_salariales>();
    }
}
