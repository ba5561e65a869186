/*
 * A cash box keyed by a caller-assigned ID_CAJA, with its description and an active flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class cajas
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ID_CAJA { get; set; }
        public string DS_CAJA { get; set; }
        public bool activa { get; set; }
    }
}
