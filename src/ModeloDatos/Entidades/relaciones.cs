/*
 * Entity Framework record with an identity id that joins several integer ids with an activo flag.
 * It links to a categoria through id_categoria and owns a horarios collection that starts empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class relaciones
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int id_administracion { get; set; }
        public int id_consorcio { get; set; }
        public int id_empleado { get; set; }
        public int id_categoria { get; set; }
        public int id_convenio { get; set; }
        public int id_obra_social { get; set; }
        public bool activa { get; set; }
        // The code reads fecha_ingreso as a DateTimeOffset; the column is a plain timestamp.
        [NotMapped]
        public DateTimeOffset? fecha_ingreso
        {
            // new DateTimeOffset(DateTime) follows the value's Kind: a Local or Unspecified time
            // gets the machine's local offset, and a Utc time gets offset zero.
            get { return fecha_ingreso_columna.HasValue ? new DateTimeOffset(fecha_ingreso_columna.Value) : (DateTimeOffset?)null; }
            // value?.DateTime drops the offset and keeps the clock time, so 10:00 at -03:00 is
            // stored as 10:00. Null clears the column.
            set { fecha_ingreso_columna = value?.DateTime; }
        }
        [Column("fecha_ingreso")]
        public DateTime? fecha_ingreso_columna { get; set; }
        public string cuenta { get; set; }
        public string nombre { get; set; }

        [ForeignKey("id_categoria")]
        public virtual categoria categoria { get; set; }
        public virtual ICollection<horarios> horarios { get; set; } = new HashSet<horarios>();
    }
}
