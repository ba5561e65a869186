namespace ModeloDatos
{
    public class liquida_grupo_periodos
    {
    }
}
