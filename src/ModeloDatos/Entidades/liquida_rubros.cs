/*
 * Entity Framework row for a rubro with a database-generated code, a description and an optional
 * short section code.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class liquida_rubros
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int CD_LIQUIDA_RUBRO { get; set; }
        public short? CD_LIQUIDA_SECCION { get; set; }
        public string DS_LIQUIDA_RUBRO { get; set; }
    }
}
