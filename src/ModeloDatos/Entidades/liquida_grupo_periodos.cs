/*
 * Entity Framework row holding, per consorcio, periodo, group and concept, an optional amount with
 * an issue date and up to two due dates, under a database-generated surrogate id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class liquida_grupo_periodos
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int CD_CONSORCIO { get; set; }
        public string ID_PERIODO { get; set; }
        public int CD_LIQUIDA_GRUPO { get; set; }
        public int id_concepto { get; set; }
        public decimal? VL_LIQUIDA { get; set; }
        public DateTime? DT_EMISION { get; set; }
        public DateTime? DT_VENCE { get; set; }
        public DateTime? vencimiento2 { get; set; }
    }
}
