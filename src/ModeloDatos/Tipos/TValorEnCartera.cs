namespace ModeloDatos.Tipos
{
    public class TValorEnCartera
    {
    }
}
