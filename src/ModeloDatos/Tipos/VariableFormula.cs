/*
 * Named decimal value: Nombre with its Valor, which defaults to 0.
 */
namespace ModeloDatos.Tipos
{
    public class VariableFormula
    {
        public string Nombre { get; set; }
        public decimal Valor { get; set; }
    }
}
