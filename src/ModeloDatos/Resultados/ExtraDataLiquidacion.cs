/*
 * Carries one int, IdEscala, which stays zero until it is set.
 */
namespace ModeloDatos
{
    public class ExtraDataLiquidacion
    {
        public int IdEscala { get; set; }
    }
}
