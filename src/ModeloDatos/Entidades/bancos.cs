/*
 * A bank keyed by its caller-assigned text code, with its name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class bancos
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string CD_BANCO { get; set; }
        public string DS_BANCO_NOMBRE { get; set; }
    }
}
