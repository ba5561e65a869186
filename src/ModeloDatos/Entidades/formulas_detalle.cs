/*
 * Entity Framework detail row of a formula; id_formula holds the parent key, and the formulas
 * navigation is loaded through it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class formulas_detalle
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int id_formula { get; set; }

        [ForeignKey("id_formula")]
        public virtual formulas formulas { get; set; }
    }
}
