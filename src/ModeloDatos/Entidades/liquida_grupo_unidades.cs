namespace ModeloDatos
{
    public class liquida_grupo_unidades
    {
    }
}
