namespace ModeloDatos.Tipos
{
    public class LineaGeneracionExpensas
    {
    }
}
