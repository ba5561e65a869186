/*
 * Entity Framework row holding a titled text for a consorcio, split into titulo, cuerpo and pie,
 * with a numeric kind in tipo_texto and a database-assigned id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class consorcios_textos
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int id_consorcio { get; set; }
        public int tipo_texto { get; set; }
        public string titulo { get; set; }
        public string cuerpo { get; set; }
        public string pie { get; set; }
    }
}
