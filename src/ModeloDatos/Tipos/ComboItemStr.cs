namespace ModeloDatos.Tipos
{
    public class ComboItemStr
    {
    }
}
