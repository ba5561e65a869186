/*
 * Entity Framework header with an identity idRecibo, linked by idMovimiento to one movimientos row
 * and owning unidades_recibos lines. Createunidades_recibo builds it from every scalar field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class unidades_recibo
    {
        /// <summary>
        /// Generated by the database on insert, so a value passed to Createunidades_recibo is not
        /// kept.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int idRecibo { get; set; }
        public int idConsorcio { get; set; }
        public string idUnidad { get; set; }
        public DateTime fecha { get; set; }
        public decimal total { get; set; }
        public decimal aCuenta { get; set; }
        public int idMovimiento { get; set; }
        public bool anulado { get; set; }

        [ForeignKey("idMovimiento")]
        public virtual movimientos movimientos { get; set; }
        /// <summary>
        /// Starts as an empty HashSet. Each unidades_recibos line links back through its ID_RECIBO
        /// key.
        /// </summary>
        public virtual ICollection<unidades_recibos> unidades_recibos { get; set; } = new HashSet<unidades_recibos>();

        public static unidades_recibo Createunidades_recibo(int idRecibo, int idConsorcio, string idUnidad, DateTime fecha, decimal total, decimal aCuenta, int idMovimiento, bool anulado)
        {
            return new unidades_recibo
            {
                idRecibo = idRecibo,
                idConsorcio = idConsorcio,
                idUnidad = idUnidad,
                fecha = fecha,
                total = total,
                aCuenta = aCuenta,
                idMovimiento = idMovimiento,
                anulado = anulado
            };
        }
    }
}
