namespace ModeloDatos
{
    public class cuentas_tipo
    {
    }
}
