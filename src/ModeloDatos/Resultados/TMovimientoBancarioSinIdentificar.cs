namespace ModeloDatos
{
    public class TMovimientoBancarioSinIdentificar
    {
    }
}
