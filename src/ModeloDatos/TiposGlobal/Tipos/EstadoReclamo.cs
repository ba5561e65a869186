namespace Tipos.Tipos
{
    public class EstadoReclamo
    {
    }
}
