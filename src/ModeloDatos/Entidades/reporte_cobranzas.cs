/*
 * Entity Framework row with a database-generated long id. It records a periodo_desde to
 * periodo_hasta range, a date, consorcio_id, usuario_id, especial_id, a tipo_doc, a unit name and
 * an eliminado flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class reporte_cobranzas
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }
        public DateTime periodo_desde { get; set; }
        public DateTime periodo_hasta { get; set; }
        public DateTime fecha { get; set; }
        public int consorcio_id { get; set; }
        public bool eliminado { get; set; }
        public int tipo_doc { get; set; }
        public int usuario_id { get; set; }
        public int especial_id { get; set; }
        public string unidad_nombre { get; set; }
    }
}
