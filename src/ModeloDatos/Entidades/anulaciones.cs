/*
 * Records an annulment: the kind of record annulled (tipo), its id, an optional counter-entry id,
 * the user, the date and a description, under a database-generated key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class anulaciones
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int tipo { get; set; }
        public int idAnulado { get; set; }
        public int? idContra { get; set; }
        public int idUsuario { get; set; }
        public DateTime fecha { get; set; }
        public string descripcion { get; set; }
    }
}
