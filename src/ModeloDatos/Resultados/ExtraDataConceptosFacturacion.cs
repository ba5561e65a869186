/*
 * Carries a single settable string, EncabezadoColumna, and nothing else.
 */
namespace ModeloDatos
{
    public class ExtraDataConceptosFacturacion
    {
        public string EncabezadoColumna { get; set; }
    }
}
