namespace ModeloDatos.Tipos
{
    public class TLocalidad
    {
    }
}
