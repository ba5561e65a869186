/*
 * Row linking a numeric movement id to a text value id and amount, plus bank and account display
 * names.
 */
namespace ModeloDatos.Tipos
{
    public class TCajaMovimValoresBancoYCuenta
    {
        public int ID_MOVIM { get; set; }
        public string ID_VALOR { get; set; }
        public decimal VL_IMPORTE { get; set; }
        public string NombreBanco { get; set; }
        public string NombreCuenta { get; set; }
    }
}
