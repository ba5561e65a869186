/*
 * Entity Framework row keyed by a code-supplied id, holding a nombre, a descripcion and a
 * definicion text.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class variables
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id { get; set; }
        public string nombre { get; set; }
        public string descripcion { get; set; }
        public string definicion { get; set; }
    }
}
