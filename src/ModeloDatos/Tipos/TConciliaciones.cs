namespace ModeloDatos.Tipos
{
    public class TConciliaciones
    {
    }
}
