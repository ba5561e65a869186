namespace ModeloDatos
{
    public class cuentas
    {
    }
}
