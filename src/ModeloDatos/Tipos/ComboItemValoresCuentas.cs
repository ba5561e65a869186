namespace ModeloDatos.Tipos
{
    public class ComboItemValoresCuentas
    {
    }
}
