namespace ModeloDatos.Tipos
{
    // Layout of the lines of one payment channel in a collections file (fixed-width text).
    // Positions start at 0; a line belongs to the channel when it starts with Prefijo.
    public class MedioPago
    {
        public string Nombre { get; set; }
        public string Prefijo { get; set; }
        // Payment code: 4 digits of building code followed by the unit number.
        public int InicioCodigo { get; set; }
        public int LargoCodigo { get; set; }
        public int InicioImporte { get; set; }
        public int LargoImporte { get; set; }
        public int DecimalesImporte { get; set; }
        public int InicioFecha { get; set; }
        // .NET date format of the payment date, e.g. "yyyyMMdd"; its length is the field's width.
        public string FormatoFecha { get; set; }
    }
}
