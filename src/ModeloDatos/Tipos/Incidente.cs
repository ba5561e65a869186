namespace ModeloDatos.Tipos
{
    public class Incidente
    {
    }
}
