namespace ModeloDatos
{
    public class ValorConBanco
    {
    }
}
