/*
 * Grid styling settings with no behavior. It covers page size and fitting, the border, and colors,
 * fonts and bold/italic flags kept separately for body, alternate rows and header. Unset Color
 * properties hold Color.Empty rather than black, and unset sizes hold 0.
 */
using System.Drawing;

namespace ModeloDatos.Tipos
{
    public class EstilosGrilla
    {
        public bool AjustarEnPagina { get; set; }
        public bool AlternarColores { get; set; }
        public int AltoPagina { get; set; }
        public int AnchoPagina { get; set; }
        public int AnchoBorde { get; set; }
        public bool Borde { get; set; }
        public Color ColorBorde { get; set; }
        public Color ColorFondo { get; set; }
        public Color ColorFondoAlternativo { get; set; }
        public Color ColorFondoEncabezado { get; set; }
        public Color ColorFuente { get; set; }
        public Color ColorFuenteAlternativo { get; set; }
        public Color ColorFuenteEncabezado { get; set; }
        public bool EncabezadoItalica { get; set; }
        public bool EncabezadoNegrita { get; set; }
        public string Fuente { get; set; }
        public string FuenteEncabezado { get; set; }
        public bool Italica { get; set; }
        public bool Negrita { get; set; }
        /// <summary>
        /// Sizes are whole numbers, so fractional font sizes cannot be stored.
        /// </summary>
        public int TamanioFuente { get; set; }
        public int TamanioFuenteEncabezado { get; set; }
    }
}
