/*
 * Entity Framework row for a formula string and an amount under a generated id, linked to its
 * formulas_detalle lines and to conceptos_salariales.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class formulas
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public string formula { get; set; }
        public decimal monto { get; set; }

        public virtual ICollection<conceptos_salariales> conceptos_salariales { get; set; } = new HashSet<conceptos_salariales>();
        /// <summary>
        /// formulas_detalle rows point back here through id_formula; both sets start empty, not
        /// null.
        /// </summary>
        public virtual ICollection<formulas_detalle> formulas_detalle { get; set; } = new HashSet<formulas_detalle>();
    }
}
