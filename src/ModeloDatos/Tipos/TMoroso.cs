namespace ModeloDatos.Tipos
{
    public class TMoroso
    {
    }
}
