/*
 * Entity Framework lookup row keyed by the code-supplied text CD_UNIDAD_TIPO, with its
 * description.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class unidades_tipos
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string CD_UNIDAD_TIPO { get; set; }
        public string DS_UNIDAD_TIPO { get; set; }
    }
}
