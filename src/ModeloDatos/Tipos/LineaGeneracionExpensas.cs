/*
 * Row keyed by building, group, concept and period id, each with a display name. It carries three
 * nullable dates and two decimal amounts, MontoAnterior and Monto, which default to zero.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class LineaGeneracionExpensas
    {
        public int IdConsorcio { get; set; }
        public string NombreConsorcio { get; set; }
        public int IdGrupo { get; set; }
        public string NombreGrupo { get; set; }
        public int IdConcepto { get; set; }
        public string NombreConcepto { get; set; }
        public string IdPeriodo { get; set; }
        public DateTime? Emision { get; set; }
        public DateTime? Vencimiento { get; set; }
        public DateTime? Vencimiento2 { get; set; }
        public decimal MontoAnterior { get; set; }
        public decimal Monto { get; set; }
    }
}
