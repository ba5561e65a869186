namespace ModeloDatos.Tipos
{
    public class ComboRelacionesItem
    {
    }
}
