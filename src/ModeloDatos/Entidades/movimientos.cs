namespace ModeloDatos
{
    public class movimientos
    {
    }
}
