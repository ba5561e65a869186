/*
 * Stores a collections file's whole content as a byte array, with its name and date, an
 * application state and optional application date, a condition code, and an optional finished flag
 * with end date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class archivos_cobranzas
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public string nombre { get; set; }
        public DateTime fecha { get; set; }
        public byte[] archivo { get; set; }
        public int estado_aplicacion { get; set; }
        public DateTime? fecha_aplicacion { get; set; }
        public int condicion_archivo { get; set; }
        public bool? finalizado { get; set; }
        public DateTime? fecha_fin { get; set; }
    }
}
