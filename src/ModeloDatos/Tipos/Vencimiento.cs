namespace ModeloDatos.Tipos
{
    public class Vencimiento
    {
    }
}
