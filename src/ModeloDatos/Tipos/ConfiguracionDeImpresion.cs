namespace ModeloDatos.Tipos
{
    public class ConfiguracionDeImpresion
    {
    }
}
