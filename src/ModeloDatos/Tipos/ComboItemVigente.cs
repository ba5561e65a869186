namespace ModeloDatos.Tipos
{
    public class ComboItemVigente
    {
    }
}
