/*
 * Entity Framework row for a cash movement holding type, creation and movement dates, description,
 * cash period, total and an annulled flag. It also records the cash box, the user and the source
 * document type and id. It owns its movimientos_detalle lines and has a static factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class movimientos
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int tipo { get; set; }
        public DateTime fechaAlta { get; set; }
        public string descripcion { get; set; }
        public string idPeriodoCaja { get; set; }
        public decimal total { get; set; }
        public DateTime fecha { get; set; }
        public bool anulado { get; set; }
        public int idCaja { get; set; }
        public int idUsuario { get; set; }
        public int tipoDoc { get; set; }
        public int idDoc { get; set; }

        /// <summary>
        /// Lines point back through idMovimiento; the set starts empty, not null.
        /// </summary>
        public virtual ICollection<movimientos_detalle> movimientos_detalle { get; set; } = new HashSet<movimientos_detalle>();

        /// <summary>
        /// Copies every argument into a new object, id included, unlike intereses.Createintereses;
        /// the detail set stays empty and is not filled here.
        /// </summary>
        public static movimientos Createmovimientos(int id, int tipo, DateTime fechaAlta, string descripcion, string idPeriodoCaja, decimal total, DateTime fecha, bool anulado, int idCaja, int idUsuario, int tipoDoc, int idDoc)
        {
            return new movimientos
            {
                id = id,
                tipo = tipo,
                fechaAlta = fechaAlta,
                descripcion = descripcion,
                idPeriodoCaja = idPeriodoCaja,
                total = total,
                fecha = fecha,
                anulado = anulado,
                idCaja = idCaja,
                idUsuario = idUsuario,
                tipoDoc = tipoDoc,
                idDoc = idDoc
            };
        }
    }
}
