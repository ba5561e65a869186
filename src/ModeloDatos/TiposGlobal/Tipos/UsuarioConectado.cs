namespace Tipos.Tipos
{
    public class UsuarioConectado
    {
    }
}
