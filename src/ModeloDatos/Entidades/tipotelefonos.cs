/*
 * Entity Framework lookup row with a code-supplied id key and a nombre.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class tipotelefonos
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id { get; set; }
        public string nombre { get; set; }
    }
}
