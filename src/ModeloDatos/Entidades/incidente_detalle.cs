namespace ModeloDatos
{
    public class incidente_detalle
    {
    }
}
