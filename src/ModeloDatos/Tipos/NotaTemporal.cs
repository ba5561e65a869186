namespace ModeloDatos.Tipos
{
    public class NotaTemporal
    {
    }
}
