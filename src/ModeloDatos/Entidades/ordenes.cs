/*
 * Entity Framework row for an orden with a short state code, creation date and user, and a total.
 * Its application date and user stay null until they are set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class ordenes
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public short estado { get; set; }
        public DateTime fecha_alta { get; set; }
        public int id_usuario_alta { get; set; }
        public decimal total { get; set; }
        public DateTime? fecha_aplicacion { get; set; }
        public int? id_usuario_aplicacion { get; set; }
    }
}
