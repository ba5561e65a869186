/*
 * Entity Framework row marking a proveedor as active or not within an administración; the caller
 * sets the pair id_proveedor and id_administracion, which forms the key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class empleados
    {
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id_proveedor { get; set; }
        [Key, Column(Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id_administracion { get; set; }
        public bool activo { get; set; }
    }
}
