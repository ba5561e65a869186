/*
 * A flat row of ints, two strings (numeroCuenta and idUnidad) and a decimal importe. Only the
 * strings can be null.
 */
namespace ModeloDatos
{
    public class TSaldoUnidad
    {
        public int idMovimiento { get; set; }
        public int idRecibo { get; set; }
        public int idSubrubro { get; set; }
        public string numeroCuenta { get; set; }
        public int idPeriodo { get; set; }
        public int concepto { get; set; }
        public int tipoDoc { get; set; }
        public string idUnidad { get; set; }
        public decimal importe { get; set; }
    }
}
