/*
 * Reconciliation state of one movement line, identified by idMovimiento and nroLinea within a
 * period, with the value id, date, a conciliado flag and a comment.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class conciliaciones
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int idMovimiento { get; set; }
        public int nroLinea { get; set; }
        public string idPeriodo { get; set; }
        public string id_valor { get; set; }
        public DateTime fecha { get; set; }
        public bool conciliado { get; set; }
        public string comentario { get; set; }
    }
}
