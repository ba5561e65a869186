/*
 * A value held in a cash box under a database-generated id, with its own text ID_VALOR, kind,
 * state and origin codes, bank, number, holder, optional amount and dates, the creating user's
 * code and an optional box. Unlike caja_movim_valores, VL_IMPORTE here may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class caja_valores
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public string ID_VALOR { get; set; }
        public string CD_VALOR { get; set; }
        public string CD_VALOR_ESTADO { get; set; }
        public string CD_VALOR_ORIGEN { get; set; }
        public string CD_BANCO { get; set; }
        public int NO_VALOR { get; set; }
        public string DS_TITULAR { get; set; }
        public decimal? VL_IMPORTE { get; set; }
        public DateTime? DT_EMISION { get; set; }
        public DateTime? DT_VENCE { get; set; }
        public DateTime? DT_ALTA { get; set; }
        public string CD_USUARIO_ALTA { get; set; }
        public short? ID_CAJA { get; set; }
    }
}
