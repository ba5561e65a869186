namespace ModeloDatos.Tipos
{
    public class CombosIncidentes
    {
    }
}
