/*
 * Entity Framework row for an interest charge on a unidad's debt in a consorcio. It holds the
 * periods involved, the concept, a receipt id, the debt amount, the percentage, the interest and
 * the balance. A static factory builds new rows.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ModeloDatos
{
    public class intereses
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int id { get; set; }
        public int idConsorcio { get; set; }
        public string idUnidad { get; set; }
        public string alPeriodo { get; set; }
        public string idPeriodo { get; set; }
        public string idConcepto { get; set; }
        public int idCbte { get; set; }
        /// <summary>
        /// Only montoDeuda is nullable; porcentaje, interes and saldo always hold a value.
        /// </summary>
        public decimal? montoDeuda { get; set; }
        public decimal porcentaje { get; set; }
        public decimal interes { get; set; }
        public decimal saldo { get; set; }

        /// <summary>
        /// Copies each argument into the matching property and leaves id at zero, so the database
        /// assigns the identity on insert.
        /// </summary>
        public static intereses Createintereses(int idConsorcio, string idUnidad, string alPeriodo, string idPeriodo, string idConcepto, int idCbte, decimal? montoDeuda, decimal porcentaje, decimal interes, decimal saldo)
        {
            return new intereses
            {
                idConsorcio = idConsorcio,
                idUnidad = idUnidad,
                alPeriodo = alPeriodo,
                idPeriodo = idPeriodo,
                idConcepto = idConcepto,
                idCbte = idCbte,
                montoDeuda = montoDeuda,
                porcentaje = porcentaje,
                interes = interes,
                saldo = saldo
            };
        }
    }
}
