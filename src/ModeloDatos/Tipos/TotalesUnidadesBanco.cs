namespace ModeloDatos.Tipos
{
    public class TotalesUnidadesBanco
    {
    }
}
