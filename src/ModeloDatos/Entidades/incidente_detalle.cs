/*
 * Entity Framework line of an incidente, keyed by incident id and line number. It records
 * responsible and assigning users, consorcio, unidad, proveedor, tipo, estado, date, due date,
 * description and amount.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class incidente_detalle
    {
        /// <summary>
        /// The caller sets both key parts, so whichever code adds lines must number them, and one
        /// (id_incidente, linea) pair cannot be stored twice.
        /// </summary>
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id_incidente { get; set; }
        [Key, Column(Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short linea { get; set; }
        public int id_responsable { get; set; }
        public int id_asigno { get; set; }
        public int id_consorcio { get; set; }
        public string id_unidad { get; set; }
        public int id_proveedor { get; set; }
        public int id_tipo { get; set; }
        public int id_estado { get; set; }
        public int id_administracion { get; set; }
        public DateTime fecha { get; set; }
        public DateTime vencimiento { get; set; }
        public string descripcion { get; set; }
        public decimal importe { get; set; }

        /// <summary>
        /// id_incidente is both the first key part and the foreign key to the parent incidente.
        /// </summary>
        [ForeignKey("id_incidente")]
        public virtual incidente incidente { get; set; }
        [ForeignKey("id_tipo")]
        public virtual tipo tipo { get; set; }
        [ForeignKey("id_estado")]
        public virtual estado estado { get; set; }
    }
}
