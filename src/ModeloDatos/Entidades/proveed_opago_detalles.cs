/*
 * Entity Framework line of a proveed_opago, keyed by idOpago and linea. It carries an amount, the
 * idCbte and lineaCbte pair it refers to, and a date. Createproveed_opago_detalles sets every
 * scalar field.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class proveed_opago_detalles
    {
        /// <summary>
        /// Neither key part is generated, so the caller numbers linea within each idOpago. Two
        /// lines with the same pair clash on insert.
        /// </summary>
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int idOpago { get; set; }
        [Key, Column(Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public short linea { get; set; }
        public short lineaPago { get; set; }
        public decimal importe { get; set; }
        public int idCbte { get; set; }
        public short lineaCbte { get; set; }
        public int tipoPago { get; set; }
        public int? idSubrubro { get; set; }
        public DateTime fecha { get; set; }

        /// <summary>
        /// idOpago is both the first key part and the link to the header, whose collection holds
        /// these lines.
        /// </summary>
        [ForeignKey("idOpago")]
        public virtual proveed_opago proveed_opago { get; set; }

        public static proveed_opago_detalles Createproveed_opago_detalles(int idOpago, short linea, short lineaPago, decimal importe, int idCbte, short lineaCbte, int tipoPago, int? idSubrubro, DateTime fecha)
        {
            return new proveed_opago_detalles
            {
                idOpago = idOpago,
                linea = linea,
                lineaPago = lineaPago,
                importe = importe,
                idCbte = idCbte,
                lineaCbte = lineaCbte,
                tipoPago = tipoPago,
                idSubrubro = idSubrubro,
                fecha = fecha
            };
        }
    }
}
