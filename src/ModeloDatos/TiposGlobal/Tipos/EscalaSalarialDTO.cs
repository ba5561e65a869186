namespace Tipos.Tipos
{
    public class EscalaSalarialDTO
    {
    }
}
