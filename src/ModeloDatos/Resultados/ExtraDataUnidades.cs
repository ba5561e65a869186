/*
 * Carries one bool, Imprimir, which is false unless it is set.
 */
namespace ModeloDatos
{
    public class ExtraDataUnidades
    {
        public bool Imprimir { get; set; }
    }
}
