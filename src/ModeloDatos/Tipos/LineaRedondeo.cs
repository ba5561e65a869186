namespace ModeloDatos.Tipos
{
    public class LineaRedondeo
    {
    }
}
