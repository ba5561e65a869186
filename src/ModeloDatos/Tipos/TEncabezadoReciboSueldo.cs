namespace ModeloDatos.Tipos
{
    public class TEncabezadoReciboSueldo
    {
    }
}
