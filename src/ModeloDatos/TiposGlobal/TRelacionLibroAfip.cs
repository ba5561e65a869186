namespace Tipos
{
    public class TRelacionLibroAfip
    {
    }
}
