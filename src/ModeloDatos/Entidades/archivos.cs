namespace ModeloDatos
{
    public class archivos
    {
    }
}
