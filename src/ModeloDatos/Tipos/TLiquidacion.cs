/*
 * Liquidation header with stored totals. TotalBruto, TotalDescuentos and TotalNeto are set by
 * callers, not computed, and Data is raw text this class does not parse. ComprobantesGenerados
 * defaults to false.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class TLiquidacion
    {
        public int Id { get; set; }
        public int IdAdministracion { get; set; }
        public int IdRelacion { get; set; }
        public int IdProveedor { get; set; }
        public int IdUsuarioCarga { get; set; }
        public string Periodo { get; set; }
        public DateTime Fecha { get; set; }
        public string Nombre { get; set; }
        public decimal HorasExtra { get; set; }
        public decimal PorcentajeDescuentos { get; set; }
        public decimal TotalBruto { get; set; }
        public decimal TotalDescuentos { get; set; }
        public decimal TotalNeto { get; set; }
        public bool ComprobantesGenerados { get; set; }
        public string Data { get; set; }
    }
}
