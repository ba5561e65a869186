/*
 * Entity Framework row for an incidente recorded by a user in an administración. It holds a
 * description, a date and an urgency flag. It is linked to its tipo and estado and to a set of
 * incidente_detalle lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class incidente
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int id_usuario { get; set; }
        public int id_estado { get; set; }
        public int id_tipo { get; set; }
        public int id_administracion { get; set; }
        public string descripcion { get; set; }
        public DateTime fecha { get; set; }
        public bool urgencia { get; set; }

        [ForeignKey("id_tipo")]
        public virtual tipo tipo { get; set; }
        [ForeignKey("id_estado")]
        public virtual estado estado { get; set; }
        /// <summary>
        /// Detail lines point back through id_incidente; the set starts empty for a new incidente.
        /// </summary>
        public virtual ICollection<incidente_detalle> incidente_detalle { get; set; } = new HashSet<incidente_detalle>();
    }
}
