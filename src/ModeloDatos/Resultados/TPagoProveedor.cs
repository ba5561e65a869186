/*
 * A flat row that ties the ids of a comprobante line, recibo, valor, consorcio and cuenta to a
 * date and four decimal amounts.
 */
using System;

namespace ModeloDatos
{
    public class TPagoProveedor
    {
        public int IdComprobante { get; set; }
        public int LineaComprobante { get; set; }
        public int IdRecibo { get; set; }
        public int IdValor { get; set; }
        public int IdConsorcio { get; set; }
        public int IdCuenta { get; set; }
        public string NombreCuenta { get; set; }
        public string Descripcion { get; set; }
        public DateTime Fecha { get; set; }
        public decimal Pago { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// SaldoAnterior and SaldoActual are both stored; nothing here derives either one from the
        /// other or from Pago.
        /// </summary>
        public decimal SaldoAnterior { get; set; }
        public decimal SaldoActual { get; set; }
    }
}
