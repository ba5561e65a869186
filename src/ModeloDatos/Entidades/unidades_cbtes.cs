namespace ModeloDatos
{
    public class unidades_cbtes
    {
    }
}
