/*
 * Entity Framework row naming an estado within an administración under a caller-set id; incidente
 * and incidente_detalle reach it through id_estado.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class estado
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id { get; set; }
        public int id_administracion { get; set; }
        public string nombre { get; set; }
    }
}
