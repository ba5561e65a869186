/*
 * Entity Framework row for a localidad within a province code, with a database-generated code, a
 * full name and an abbreviation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class localidades
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int CD_LOCALIDAD { get; set; }
        public int CD_PROVINCIA { get; set; }
        public string DS_LOCALIDAD { get; set; }
        public string DS_LOCALIDAD_ABREVIATURA { get; set; }
    }
}
