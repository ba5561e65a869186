/*
 * Plain property bag for one value with its bank, account, holder, user, amount and three dates.
 * Most fields are nullable, so any of them may be absent.
 */
using System;

namespace ModeloDatos
{
    public class ValorConBanco
    {
        public string Id { get; set; }
        public string Tipo { get; set; }
        public string Estado { get; set; }
        public int? Numero { get; set; }
        public string Banco { get; set; }
        public string CBU { get; set; }
        public string Titular { get; set; }
        public string Usuario { get; set; }
        public decimal? Importe { get; set; }
        public DateTime? Alta { get; set; }
        public DateTime? Emision { get; set; }
        public DateTime? Vencimiento { get; set; }
        public int? IdCheque { get; set; }
        /// <summary>
        /// IdRecibo and IdMovimiento are non-nullable, so they read 0 when unset.
        /// </summary>
        public int IdRecibo { get; set; }
        public int IdMovimiento { get; set; }
    }
}
