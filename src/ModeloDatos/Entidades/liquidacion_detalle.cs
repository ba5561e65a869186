/*
 * Entity Framework line of a liquidacion, keyed by settlement id and line number, with concept id
 * and name, gross and net amounts, a discount percentage and a discount total.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class liquidacion_detalle
    {
        /// <summary>
        /// The caller sets both key parts; liquidacion.Copiar reuses each source line number under
        /// the new parent, so numbers must stay unique within one settlement.
        /// </summary>
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id_liquidacion { get; set; }
        [Key, Column(Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short linea { get; set; }
        public int id_concepto { get; set; }
        public string nombre_concepto { get; set; }
        public decimal monto_bruto { get; set; }
        public decimal monto_neto { get; set; }
        public decimal porcentaje_descuento { get; set; }
        public decimal total_descuento { get; set; }

        [ForeignKey("id_liquidacion")]
        public virtual liquidacion liquidacion { get; set; }
    }
}
