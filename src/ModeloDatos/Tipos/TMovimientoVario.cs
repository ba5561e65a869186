/*
 * Flat row for one movement line, identified by IdMovimiento and Linea. It carries many references
 * (detail line, concept, building, unit, provider, receipt, subrubro, value) as non-nullable
 * fields, so an unused reference reads 0, or null for the text IdUnidad.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class TMovimientoVario
    {
        public int IdMovimiento { get; set; }
        public int Linea { get; set; }
        public DateTime Fecha { get; set; }
        public string Periodo { get; set; }
        public string Descripcion { get; set; }
        public decimal Importe { get; set; }
        public int AplicacionPago { get; set; }
        public int IdCbteDetalle { get; set; }
        public int LineaDetalle { get; set; }
        public int IdConcepto { get; set; }
        public int IdConsorcio { get; set; }
        public string IdUnidad { get; set; }
        public int IdProveedor { get; set; }
        public int IdRecibo { get; set; }
        public int IdSubrubro { get; set; }
        public int IdValor { get; set; }
        public bool Anulado { get; set; }
    }
}
