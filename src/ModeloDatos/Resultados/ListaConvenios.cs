namespace ModeloDatos
{
    public class ListaConvenios
    {
    }
}
