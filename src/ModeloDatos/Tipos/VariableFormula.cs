namespace ModeloDatos.Tipos
{
    public class VariableFormula
    {
    }
}
