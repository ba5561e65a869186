namespace ModeloDatos.Tipos
{
    public class TEstadoCuentaProveedor
    {
    }
}
