namespace ModeloDatos
{
    public class bancos_cuentas
    {
    }
}
