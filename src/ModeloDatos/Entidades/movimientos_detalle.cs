/*
 * Entity Framework line of a movimientos row, keyed by movement id and line number. It holds the
 * amount, proveedor, receipt line, period, value, subrubro and consorcio, plus payment and receipt
 * ids. It also holds an optional concept, unidad, annulled flag and description. A static factory
 * fills the fixed part.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class movimientos_detalle
    {
        /// <summary>
        /// idMovimiento is both the first key part and the foreign key to the parent movimientos;
        /// neither key part is generated.
        /// </summary>
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int idMovimiento { get; set; }
        [Key, Column(Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int nroLinea { get; set; }
        public decimal importe { get; set; }
        public int idProveedor { get; set; }
        public int idCbteDetalle { get; set; }
        public string idPeriodo { get; set; }
        public int idValor { get; set; }
        public int idSubrubro { get; set; }
        public int noLineaDetalle { get; set; }
        public int? idConsorcio { get; set; }
        public int aplicacionPago { get; set; }
        public int idRecibo { get; set; }
        public int? idConcepto { get; set; }
        public string idUnidad { get; set; }
        public bool? anulado { get; set; }
        public string descripcion { get; set; }

        [ForeignKey("idMovimiento")]
        public virtual movimientos movimientos { get; set; }
        /// <summary>
        /// The navigation follows the nullable idConcepto, so a line without a concept has no
        /// conceptosfacturacion.
        /// </summary>
        [ForeignKey("idConcepto")]
        public virtual conceptosfacturacion conceptosfacturacion { get; set; }

        /// <summary>
        /// Takes idConsorcio as a plain int and stores it in the nullable property, so every
        /// factory-made line carries a consorcio, while idConcepto, idUnidad, anulado and
        /// descripcion stay null.
        /// </summary>
        public static movimientos_detalle Createmovimientos_detalle(int idMovimiento, int nroLinea, decimal importe, int idProveedor, int idCbteDetalle, string idPeriodo, int idValor, int idSubrubro, int noLineaDetalle, int idConsorcio, int aplicacionPago, int idRecibo)
        {
            return new movimientos_detalle
            {
                idMovimiento = idMovimiento,
                nroLinea = nroLinea,
                importe = importe,
                idProveedor = idProveedor,
                idCbteDetalle = idCbteDetalle,
                idPeriodo = idPeriodo,
                idValor = idValor,
                idSubrubro = idSubrubro,
                noLineaDetalle = noLineaDetalle,
                idConsorcio = idConsorcio,
                aplicacionPago = aplicacionPago,
                idRecibo = idRecibo
            };
        }
    }
}
