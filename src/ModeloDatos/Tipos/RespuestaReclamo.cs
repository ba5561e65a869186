namespace ModeloDatos.Tipos
{
    public class RespuestaReclamo
    {
    }
}
