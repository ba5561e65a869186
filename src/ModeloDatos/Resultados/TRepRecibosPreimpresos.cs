namespace ModeloDatos
{
    public class TRepRecibosPreimpresos
    {
    }
}
