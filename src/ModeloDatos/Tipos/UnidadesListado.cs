namespace ModeloDatos.Tipos
{
    public class UnidadesListado
    {
    }
}
