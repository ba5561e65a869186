/*
 * One desktop component placed by a user in an administration: its column, component name,
 * configuration text and title.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class configuracion_escritorio
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int id_administracion { get; set; }
        public int id_usuario { get; set; }
        public short columna { get; set; }
        public string componente { get; set; }
        public string config_componente { get; set; }
        public string titulo { get; set; }
    }
}
