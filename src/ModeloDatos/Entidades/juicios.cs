namespace ModeloDatos
{
    public class juicios
    {
    }
}
