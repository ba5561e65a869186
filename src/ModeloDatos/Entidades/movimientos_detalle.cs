namespace ModeloDatos
{
    public class movimientos_detalle
    {
    }
}
