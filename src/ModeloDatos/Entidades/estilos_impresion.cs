namespace ModeloDatos
{
    public class estilos_impresion
    {
    }
}
