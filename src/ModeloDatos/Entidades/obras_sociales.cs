/*
 * Entity Framework row for an obra social in an administración, with sigla, name, active flag and
 * optional id_afip, under a database-generated key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class obras_sociales
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public string sigla { get; set; }
        public string nombre { get; set; }
        public int id_administracion { get; set; }
        public bool activa { get; set; }
        public int? id_afip { get; set; }
    }
}
