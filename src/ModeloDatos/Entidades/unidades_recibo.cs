namespace ModeloDatos
{
    public class unidades_recibo
    {
    }
}
