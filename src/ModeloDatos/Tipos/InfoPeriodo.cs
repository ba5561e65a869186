namespace ModeloDatos.Tipos
{
    public class InfoPeriodo
    {
    }
}
