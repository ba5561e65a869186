namespace ModeloDatos.Tipos
{
    public class TCuentasConRubro
    {
    }
}
