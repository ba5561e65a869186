/*
 * Page setup values: an orientation flag, page and font sizes as ints, four decimal margins and a
 * letterhead flag. The code defines no units for any of them.
 */
namespace ModeloDatos.Tipos
{
    public class ConfiguracionDeImpresion
    {
        public bool Apaisado { get; set; }
        public int TamanoPagina { get; set; }
        public int TamanoLetra { get; set; }
        public decimal MargenSuperior { get; set; }
        public decimal MargenInferior { get; set; }
        public decimal MargenDerecho { get; set; }
        public decimal MargenIzquierdo { get; set; }
        public bool UsarMembrete { get; set; }
    }
}
