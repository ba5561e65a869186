/*
 * Holds one payment line: the value's id and kind code, bank, number, holder, due date, amount and
 * cheque id, plus its bank data.
 */
using System;

namespace AdministracionGlobal.Ayudantes
{
    public class LineaPago
    {
        public string IdValor { get; set; }
        public string CodigoValor { get; set; }
        public string CodigoBanco { get; set; }
        public string NumeroValor { get; set; }
        public string TitularValor { get; set; }
        public DateTime VencimientoValor { get; set; }
        public decimal MontoValor { get; set; }
        public int IdCheque { get; set; }
        /// <summary>
        /// DatosValor has its own IdValor and CodigoBanco, separate from this line's properties.
        /// </summary>
        public DatosValor DatosValor { get; set; }
    }
}
