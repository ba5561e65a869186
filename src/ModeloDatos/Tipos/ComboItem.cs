namespace ModeloDatos.Tipos
{
    public class ComboItem
    {
    }
}
