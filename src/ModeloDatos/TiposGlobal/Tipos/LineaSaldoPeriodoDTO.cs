namespace Tipos.Tipos
{
    public class LineaSaldoPeriodoDTO
    {
    }
}
