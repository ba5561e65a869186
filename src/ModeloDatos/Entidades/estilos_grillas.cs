namespace ModeloDatos
{
    public class estilos_grillas
    {
    }
}
