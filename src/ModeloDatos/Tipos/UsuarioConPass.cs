namespace ModeloDatos.Tipos
{
    public class UsuarioConPass
    {
    }
}
