/*
 * Plain data for one valor: string and optional integer ids, bank code and name, number, holder,
 * amount, dates and origin, state and user codes.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class TValorEnCartera
    {
        public string ID_VALOR { get; set; }
        /// <summary>
        /// IdCheque, ID_CAJA and NO_VALOR are nullable, so rows without them carry null instead of
        /// 0.
        /// </summary>
        public int? IdCheque { get; set; }
        public short? ID_CAJA { get; set; }
        public string CD_VALOR { get; set; }
        public string CD_BANCO { get; set; }
        public string NombreBanco { get; set; }
        public int? NO_VALOR { get; set; }
        public string DS_TITULAR { get; set; }
        public decimal VL_IMPORTE { get; set; }
        public DateTime? DT_EMISION { get; set; }
        /// <summary>
        /// DT_VENCE is the only non-nullable date, so unset it is DateTime.MinValue.
        /// </summary>
        public DateTime DT_VENCE { get; set; }
        public DateTime? DT_ALTA { get; set; }
        public string CD_VALOR_ORIGEN { get; set; }
        public string CD_VALOR_ESTADO { get; set; }
        public string CD_USUARIO_ALTA { get; set; }
    }
}
