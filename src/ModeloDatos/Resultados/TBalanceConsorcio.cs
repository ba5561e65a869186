namespace ModeloDatos
{
    public class TBalanceConsorcio
    {
    }
}
