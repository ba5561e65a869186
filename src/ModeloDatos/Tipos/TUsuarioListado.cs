namespace ModeloDatos.Tipos
{
    public class TUsuarioListado
    {
    }
}
