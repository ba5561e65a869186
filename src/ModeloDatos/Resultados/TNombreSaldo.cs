/*
 * Pairs a Nombre string with a decimal Saldo.
 */
namespace ModeloDatos
{
    public class TNombreSaldo
    {
        public string Nombre { get; set; }
        public decimal Saldo { get; set; }
    }
}
