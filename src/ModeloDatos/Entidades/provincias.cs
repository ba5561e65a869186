/*
 * Entity Framework lookup row keyed by the pair CD_PAIS and CD_PROVINCIA, both supplied by the
 * code, with DS_PROVINCIA as its text.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class provincias
    {
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int CD_PAIS { get; set; }
        [Key, Column(Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int CD_PROVINCIA { get; set; }
        public string DS_PROVINCIA { get; set; }
    }
}
