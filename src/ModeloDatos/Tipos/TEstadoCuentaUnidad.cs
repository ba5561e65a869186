namespace ModeloDatos.Tipos
{
    public class TEstadoCuentaUnidad
    {
    }
}
