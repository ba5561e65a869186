/*
 * Entity Framework row with a code-supplied long ID linking an ID_USUARIO to a short ID_CAJA.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class usuarios_caja
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long ID { get; set; }
        public int ID_USUARIO { get; set; }
        public short ID_CAJA { get; set; }
    }
}
