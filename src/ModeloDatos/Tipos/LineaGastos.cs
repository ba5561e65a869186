namespace ModeloDatos.Tipos
{
    public class LineaGastos
    {
    }
}
