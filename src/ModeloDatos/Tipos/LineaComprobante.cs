/*
 * Voucher line that pairs building, unit and subrubro ids with their names, plus detail, period
 * and amount. The ten-argument constructor sets only those fields. Emision and Vencimiento stay
 * DateTime.MinValue until they are assigned separately.
 */
using System;

namespace ModeloDatos.Tipos
{
    public class LineaComprobante
    {
        /// <summary>
        /// Kept because declaring the ten-argument constructor removes the implicit parameterless
        /// one, which object-initializer syntax needs.
        /// </summary>
        public LineaComprobante()
        {
        }

        public LineaComprobante(string numero, int idConsorcio, string nombreConsorcio, string idUnidad, string nombreUnidad,
            int idSubrubro, string nombreSubrubro, string detalle, string periodo, decimal importe)
        {
            Numero = numero;
            IdConsorcio = idConsorcio;
            NombreConsorcio = nombreConsorcio;
            IdUnidad = idUnidad;
            NombreUnidad = nombreUnidad;
            IdSubrubro = idSubrubro;
            NombreSubrubro = nombreSubrubro;
            Detalle = detalle;
            Periodo = periodo;
            Importe = importe;
        }

        public string Numero { get; set; }
        public int IdConsorcio { get; set; }
        public string NombreConsorcio { get; set; }
        public string IdUnidad { get; set; }
        public string NombreUnidad { get; set; }
        public int IdSubrubro { get; set; }
        public string NombreSubrubro { get; set; }
        public string Detalle { get; set; }
        public string Periodo { get; set; }
        public decimal Importe { get; set; }
        public DateTime Emision { get; set; }
        public DateTime Vencimiento { get; set; }
    }
}
