/*
 * Entity Framework row keyed by id, numero and tipo together, so one id may hold several numbers,
 * each under its tipo.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class telefonos
    {
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id { get; set; }
        [Key, Column(Order = 1)]
        public string numero { get; set; }
        [Key, Column(Order = 2), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int tipo { get; set; }
    }
}
