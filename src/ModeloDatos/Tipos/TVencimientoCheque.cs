namespace ModeloDatos.Tipos
{
    public class TVencimientoCheque
    {
    }
}
