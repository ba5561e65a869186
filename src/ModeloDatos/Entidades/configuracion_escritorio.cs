namespace ModeloDatos
{
    public class configuracion_escritorio
    {
    }
}
