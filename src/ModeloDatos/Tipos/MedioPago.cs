namespace ModeloDatos.Tipos
{
    public class MedioPago
    {
    }
}
