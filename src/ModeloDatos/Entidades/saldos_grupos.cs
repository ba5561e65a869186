namespace ModeloDatos
{
    public class saldos_grupos
    {
    }
}
