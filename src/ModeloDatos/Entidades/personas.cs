/*
 * Entity Framework row for a persona with a generated id, a user id and a name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class personas
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID_PERSONA { get; set; }
        public int ID_USUARIO { get; set; }
        public string DS_NOMBRE { get; set; }
    }
}
