namespace ModeloDatos
{
    public class TBalancePatrimonialConsorcio
    {
    }
}
