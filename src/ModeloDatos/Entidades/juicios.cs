/*
 * Entity Framework row for a juicio line in a consorcio, with a type code, an active flag and a
 * creation date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class juicios
    {
        /// <summary>
        /// The caller sets both parts of the (id, linea) key, so one id can carry several lines.
        /// </summary>
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int id { get; set; }
        [Key, Column(Order = 1), DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int linea { get; set; }
        public int tipo { get; set; }
        public int id_consorcio { get; set; }
        public bool activo { get; set; }
        public DateTime alta { get; set; }
    }
}
