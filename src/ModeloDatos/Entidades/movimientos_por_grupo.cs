namespace ModeloDatos
{
    public class movimientos_por_grupo
    {
    }
}
