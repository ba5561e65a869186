/*
 * Entity Framework row for one periodo of a consorcio. It holds opening and closing dates, amounts
 * to collect and collected, lock and state flags, the user, two due dates, an optional interest
 * and the next cutoff.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class periodos
    {
        // Surrogate key: RevertirCierrePeriodo renames the periodo of a stored row.
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int idConsorcio { get; set; }
        public string periodo { get; set; }
        public DateTime apertura { get; set; }
        /// <summary>
        /// cierre stays null while there is no closing date; the cerrado flag is kept separately
        /// from it.
        /// </summary>
        public DateTime? cierre { get; set; }
        public decimal aRecaudar { get; set; }
        public decimal recaudado { get; set; }
        public bool bloqueado { get; set; }
        public bool ingresoBloqueado { get; set; }
        public bool cerrado { get; set; }
        public bool enCurso { get; set; }
        public bool expensaGenerada { get; set; }
        public bool interesGenerado { get; set; }
        public int idUsuario { get; set; }
        public DateTime vencimiento { get; set; }
        public DateTime? vencimiento2 { get; set; }
        public decimal? interes { get; set; }
        public DateTime proximoCorte { get; set; }
    }
}
