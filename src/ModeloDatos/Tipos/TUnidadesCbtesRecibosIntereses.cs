/*
 * Property bag with no logic: a unit's identifiers, email, period, Tipo code and its balance,
 * interest, percentage and _AGUA amounts.
 */
namespace ModeloDatos.Tipos
{
    public class TUnidadesCbtesRecibosIntereses
    {
        public int ID { get; set; }
        public string ID_UNIDAD { get; set; }
        public string NO_UNIDAD { get; set; }
        public string EMAIL { get; set; }
        public string ID_PERIODO { get; set; }
        public int Tipo { get; set; }
        /// <summary>
        /// VL_SALDO and Intereses are nullable, so an absent value stays null; the other decimals
        /// default to 0.
        /// </summary>
        public decimal? VL_SALDO { get; set; }
        public decimal? Intereses { get; set; }
        public decimal Interes { get; set; }
        public decimal Porcentaje { get; set; }
        public decimal SALDO_AGUA { get; set; }
        public decimal INTERESES_AGUA { get; set; }
        public decimal AJUSTE_AGUA { get; set; }
    }
}
