namespace ModeloDatos.Tipos
{
    public class TAnulaciones
    {
    }
}
