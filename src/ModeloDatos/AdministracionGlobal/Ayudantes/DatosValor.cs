namespace AdministracionGlobal.Ayudantes
{
    // Bank data of a payment line (cheque, deposit, transfer or unidentified bank movement).
    public class DatosValor
    {
        // For unidentified bank movements: "idMovimiento-nroLinea".
        public string IdValor { get; set; }
        public string CodigoBanco { get; set; }
        public decimal CodigoBancoCuenta { get; set; }
        public int? IdConsorcioAsociado { get; set; }
    }
}
