/*
 * Entity Framework header record with a database-generated id. It is linked by idMovimiento to one
 * movimientos row and owns a set of proveed_opago_detalles lines. Createproveed_opago builds an
 * instance from every scalar field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class proveed_opago
    {
        /// <summary>
        /// Identity: the database assigns id on insert, so any value set before SaveChanges is
        /// replaced, including one passed to Createproveed_opago.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int idMovimiento { get; set; }
        public int idProveedor { get; set; }
        public DateTime fecha { get; set; }
        public string idPeriodo { get; set; }
        public int idCaja { get; set; }
        public decimal total { get; set; }
        public decimal aCuenta { get; set; }
        public int idUsuario { get; set; }
        public bool anulado { get; set; }
        public int tipo { get; set; }

        [ForeignKey("idMovimiento")]
        public virtual movimientos movimientos { get; set; }
        /// <summary>
        /// Starts as an empty HashSet, so lines can be added to a new header without a null check.
        /// The lines point back through their idOpago key.
        /// </summary>
        public virtual ICollection<proveed_opago_detalles> proveed_opago_detalles { get; set; } = new HashSet<proveed_opago_detalles>();

        /// <summary>
        /// Copies each argument into the matching property. The movimientos navigation stays unset
        /// and the detail collection stays empty.
        /// </summary>
        public static proveed_opago Createproveed_opago(int id, int idMovimiento, int idProveedor, DateTime fecha, string idPeriodo, int idCaja, decimal total, decimal aCuenta, int idUsuario, bool anulado, int tipo)
        {
            return new proveed_opago
            {
                id = id,
                idMovimiento = idMovimiento,
                idProveedor = idProveedor,
                fecha = fecha,
                idPeriodo = idPeriodo,
                idCaja = idCaja,
                total = total,
                aCuenta = aCuenta,
                idUsuario = idUsuario,
                anulado = anulado,
                tipo = tipo
            };
        }
    }
}
