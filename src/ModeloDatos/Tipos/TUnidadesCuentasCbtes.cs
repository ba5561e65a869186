namespace ModeloDatos.Tipos
{
    public class TUnidadesCuentasCbtes
    {
    }
}
