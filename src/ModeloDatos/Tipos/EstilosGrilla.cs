namespace ModeloDatos.Tipos
{
    public class EstilosGrilla
    {
    }
}
