/*
 * Entity Framework row for a cheque of a consorcio and chequera, with optional number, dates and
 * CUIT, a persona, an IVA condition and an integer estado, under a database-generated id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class factura_cheques
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int id_consorcio { get; set; }
        public string id_chequera { get; set; }
        /// <summary>
        /// numero, alta, venc and cuit are nullable, so any of them may be absent on a stored row.
        /// </summary>
        public int? numero { get; set; }
        public DateTime? alta { get; set; }
        public DateTime? venc { get; set; }
        public string cuenta { get; set; }
        public int persona_id { get; set; }
        public string condic_iva { get; set; }
        public decimal? cuit { get; set; }
        public int estado { get; set; }
    }
}
