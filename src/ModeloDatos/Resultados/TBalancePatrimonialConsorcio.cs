/*
 * Three decimals, Activo, Pasivo and Patrimonio, each stored independently of the others.
 */
namespace ModeloDatos
{
    public class TBalancePatrimonialConsorcio
    {
        public decimal Activo { get; set; }
        public decimal Pasivo { get; set; }
        public decimal Patrimonio { get; set; }
    }
}
