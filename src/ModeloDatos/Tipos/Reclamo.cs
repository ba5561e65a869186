namespace ModeloDatos.Tipos
{
    public class Reclamo
    {
    }
}
