/*
 * Entity Framework row with an identity id, nombre, sigla, activo flag and id_administracion. It
 * owns a convenios collection that starts empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class sindicatos
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public string nombre { get; set; }
        public string sigla { get; set; }
        public bool activo { get; set; }
        public int id_administracion { get; set; }

        public virtual ICollection<convenios> convenios { get; set; } = new HashSet<convenios>();
    }
}
