namespace ModeloDatos.Tipos
{
    public class TDistribucionExpensas
    {
    }
}
