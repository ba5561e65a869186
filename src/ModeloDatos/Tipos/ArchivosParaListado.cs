namespace ModeloDatos.Tipos
{
    public class ArchivosParaListado
    {
    }
}
