/*
 * Entity Framework lookup row keyed by the code-supplied text CD_SITIVA, with a description and a
 * short NO_ORDEN.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class sitiva
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string CD_SITIVA { get; set; }
        public string DS_SITIVA { get; set; }
        public short NO_ORDEN { get; set; }
    }
}
