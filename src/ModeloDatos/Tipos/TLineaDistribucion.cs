/*
 * Distribution row whose columns vary, stored as a case-insensitive dictionary from column name to
 * value. The IDataRecord constructor copies every field of the record's current row and turns
 * DBNull into null. The typed properties read their key through Valor and Importe and write it
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace ModeloDatos.Tipos
{
    public class TLineaDistribucion : Dictionary<string, object>
    {
        // Each line carries the variable set of columns of the distribution as key/value pairs;
        // the named properties read and write their own key.
        public TLineaDistribucion() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// Keys ignore case, so a later column whose name differs only by case overwrites the
        /// earlier one.
        /// </summary>
        public TLineaDistribucion(IDataRecord record) : this()
        {
            for (int i = 0; i < record.FieldCount; i++)
                this[record.GetName(i)] = record.IsDBNull(i) ? null : record.GetValue(i);
        }

        /// <summary>
        /// Yields null when the stored value is not a string, for example an int.
        /// </summary>
        public string idUnidad { get { return Valor("idUnidad") as string; } set { this["idUnidad"] = value; } }
        public decimal saldoApertura { get { return Importe("saldoApertura"); } set { this["saldoApertura"] = value; } }
        public decimal debitos { get { return Importe("debitos"); } set { this["debitos"] = value; } }
        public decimal creditos { get { return Importe("creditos"); } set { this["creditos"] = value; } }
        public decimal interesesPeriodo { get { return Importe("interesesPeriodo"); } set { this["interesesPeriodo"] = value; } }
        public decimal SumaImporte { get { return Importe("SumaImporte"); } set { this["SumaImporte"] = value; } }
        public decimal SaldoAntesExpensas { get { return Importe("SaldoAntesExpensas"); } set { this["SaldoAntesExpensas"] = value; } }
        public decimal SaldoAlCierre { get { return Importe("SaldoAlCierre"); } set { this["SaldoAlCierre"] = value; } }

        /// <summary>
        /// A missing key yields null instead of the exception the indexer would throw.
        /// </summary>
        private object Valor(string clave)
        {
            object valor;
            return TryGetValue(clave, out valor) ? valor : null;
        }

        /// <summary>
        /// A missing or null entry reads as 0. Otherwise Convert.ToDecimal converts the value: a
        /// stored int 5 returns 5m, while a non-numeric string throws FormatException.
        /// </summary>
        private decimal Importe(string clave)
        {
            var valor = Valor(clave);
            return valor == null ? decimal.Zero : Convert.ToDecimal(valor);
        }
    }
}
