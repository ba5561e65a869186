/*
 * Entity Framework row giving the percentage PC_GRUPO of a unidad for a concept in a consorcio,
 * under a generated 64-bit id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class liquida_grupo_unidades
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }
        public int CD_CONSORCIO { get; set; }
        public int ID_CONCEPTO { get; set; }
        public string ID_UNIDAD { get; set; }
        public decimal PC_GRUPO { get; set; }
    }
}
