namespace ModeloDatos
{
    public class unidades_tipos
    {
    }
}
