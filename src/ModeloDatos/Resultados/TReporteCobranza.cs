/*
 * A flat row of ids, names, four dates, two decimals and an Anulado flag. Only the string fields
 * can be null.
 */
using System;

namespace ModeloDatos
{
    public class TReporteCobranza
    {
        public int Id { get; set; }
        public int IdMovimiento { get; set; }
        public int IdRecibo { get; set; }
        public int IdConsorcio { get; set; }
        public string NombreConsorcio { get; set; }
        public string IdUnidad { get; set; }
        public string NombreUnidad { get; set; }
        public int Tipo { get; set; }
        /// <summary>
        /// Fecha, FechaRecibo, FechaMovimiento and FechaAlta are four separate DateTime values; any
        /// that is left unset reads as DateTime.MinValue.
        /// </summary>
        public DateTime Fecha { get; set; }
        public DateTime FechaRecibo { get; set; }
        public DateTime FechaMovimiento { get; set; }
        public DateTime FechaAlta { get; set; }
        public string Descripcion { get; set; }
        public string PeriodoCaja { get; set; }
        /// <summary>
        /// Importe and Total are stored separately; nothing here computes one from the other.
        /// </summary>
        public decimal Importe { get; set; }
        public decimal Total { get; set; }
        public bool Anulado { get; set; }
        public int IdCaja { get; set; }
        public int IdUsuario { get; set; }
        public string NombreUsuario { get; set; }
        public int TipoDoc { get; set; }
        public int IdDoc { get; set; }
    }
}
