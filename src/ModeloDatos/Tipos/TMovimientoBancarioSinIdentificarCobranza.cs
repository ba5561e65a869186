namespace ModeloDatos.Tipos
{
    public class TMovimientoBancarioSinIdentificarCobranza
    {
    }
}
