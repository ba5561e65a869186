namespace ModeloDatos
{
    public class unidades_recibos
    {
    }
}
