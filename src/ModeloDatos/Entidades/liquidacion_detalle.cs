namespace ModeloDatos
{
    public class liquidacion_detalle
    {
    }
}
