/*
 * Entity Framework row for a proveedor with a generated code, name, CUIT and state as strings. It
 * has flags for showing its data in a liquidacion and for employee status, plus an optional
 * service code.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class proveed
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int CD_PROVEEDOR { get; set; }
        public string DS_PROVEED_NOMBRE { get; set; }
        public string DS_PROVEED_CUIT { get; set; }
        public string CD_PROVEED_ESTADO { get; set; }
        public bool mostrar_datos_en_liquidacion { get; set; }
        public bool es_empleado { get; set; }
        public int? CD_SERVICIO { get; set; }
    }
}
