/*
 * Entity Framework row with an identity id pairing id_consorcio with id_usuario, plus a habilitado
 * value kept as a short.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class usuario_titular
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int id_consorcio { get; set; }
        public int id_usuario { get; set; }
        public short habilitado { get; set; }
    }
}
